/*
 * Parses a gateway's WISPr reply XML into a reply message, response code and logoff URL, and keeps
 * the raw text as well. An AuthenticationReply is used if present, and a LogoffReply only when
 * there is none.
 */
using System;
using System.Xml;

namespace ZalbeLor.Connectivity.Wispr
{
    /// <summary>
    /// Reads the gateway's WISPr 1.0 AuthenticationReply or LogoffReply.
    /// </summary>
    public class WisprCompletedEventArgs : EventArgs
    {
        public WisprCompletedEventArgs(string xml)
        {
            RawXML = xml;
            // Starts empty so handlers get a string even when the reply or its ReplyMessage is
            // missing; ResponseCode then stays 0 and LogoffURL null.
            ReplyMessage = "";

            var document = new XmlDocument();
            document.LoadXml(xml);
            XmlNode reply = document.SelectSingleNode("/WISPAccessGatewayParam/AuthenticationReply") ??
                            document.SelectSingleNode("/WISPAccessGatewayParam/LogoffReply");
            if (reply == null)
            {
                return;
            }
            XmlNode node = reply.SelectSingleNode("ReplyMessage");
            if (node != null)
            {
                ReplyMessage = node.InnerText;
            }
            node = reply.SelectSingleNode("ResponseCode");
            if (node != null)
            {
                ResponseCode = int.Parse(node.InnerText);
            }
            node = reply.SelectSingleNode("LogoffURL");
            if (node != null)
            {
                LogoffURL = node.InnerText;
            }
        }

        public string RawXML { get; private set; }
        public string ReplyMessage { get; private set; }
        public int ResponseCode { get; private set; }
        public string LogoffURL { get; private set; }
    }
}
