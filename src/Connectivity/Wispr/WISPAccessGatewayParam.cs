using System.Xml.Serialization;

namespace ZalbeLor.Connectivity.Wispr
{
    /// <summary>
    /// The WISPr 1.0 block that a captive portal's gateway puts in its redirect.
    /// </summary>
    [XmlRoot("WISPAccessGatewayParam")]
    public class WISPAccessGatewayParam
    {
        public WISPAccessGatewayParamRedirect Redirect { get; set; }
    }

    public class WISPAccessGatewayParamRedirect
    {
        public string AccessProcedure { get; set; }
        public string AccessLocation { get; set; }
        public string LocationName { get; set; }
        public string LoginURL { get; set; }
        public string AbortLoginURL { get; set; }
        public int MessageType { get; set; }
        public int ResponseCode { get; set; }
    }
}
