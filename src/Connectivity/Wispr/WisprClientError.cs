/*
 * Lists the failure causes a WISPr client passes to its failed events.
 */
namespace ZalbeLor.Connectivity.Wispr
{
    public enum WisprClientError {
        NetworkError,
        InvalidResponse,
        NoLogInUrl,
        NoLogOutUrl
    }

}
