/*
 * Defines the values the connection layer reports: link and cloud state, login state, internet
 * reachability, operation results and failure causes.
 */
namespace ZalbeLor.Connectivity
{
    public enum ConnectionStatus {
        WindowsNotManagingWifi,
        WifiAdapterNotAvailable,
        NoConnection,
        Ethernet,
        WifiNonCloud,
        WifiCloudProblemWithVenue,
        WifiCloudRequiresLogin,
        WifiCloud
    }

    public enum LoginStatus
    {
        LoggedOut,
        AlternativeAuthentication,
        Busy,
        LoggedIn        
    }

    public enum InternetStatus
    {
        Connected,
        Redirect,
        Disconnected,
        Checking
    }

    public enum ConnectionOperationResult
    {
        Succeeded,
        InvalidProduct,
        InvalidAccount,
        OtherFailure
    }

    /// <summary>
    /// Holds the same names as WisprClientError but in a different order, so the two convert by
    /// name, not by numeric cast.
    /// </summary>
    public enum FailReason {
        InvalidResponse,
        NetworkError,
        NoLogInUrl,
        NoLogOutUrl
    }
    
}
