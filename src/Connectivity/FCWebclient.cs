using System.Net;

namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// The web client the program is given wherever it asks for an IFCWebclient.
    /// </summary>
    public class FCWebclient : WebClient, IFCWebclient
    {
    }
}
