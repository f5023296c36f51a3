/*
 * Pulls the first WISPAccessGatewayParam element out of a page's text, matching tags
 * case-insensitively. It returns the span from the opening tag through the closing tag with
 * ampersands escaped, or null when either tag is missing.
 */
using System;
using NLog;

namespace ZalbeLor.Connectivity.Wispr
{
    class WisprUtil
    {
        public static String WISPR_TAG_NAME = "WISPAccessGatewayParam";

        public static String getWisprXML(String source)
        {
            string wispr = null;
            int wisprIndex = source.IndexOf("<" + WISPR_TAG_NAME, StringComparison.OrdinalIgnoreCase);
            if (wisprIndex < 0)
            {
                return wispr;
            }
            //Getting end index
            int endIndex = source.IndexOf("</" + WISPR_TAG_NAME + ">", wisprIndex, StringComparison.OrdinalIgnoreCase);
            if (endIndex > -1)
            {
                // Moves the end past the closing tag, which is "</" (2) plus the 22-character name
                // plus ">" (1). That is 25 characters, so Substring takes in the whole element.
                endIndex += WISPR_TAG_NAME.Length + 3;
            }
            if (wisprIndex > -1 && endIndex > -1)
            {
                wispr = source.Substring(wisprIndex, endIndex - wisprIndex);
                // Every ampersand is escaped, even one already written as an entity, so an
                // existing "&amp;" becomes "&amp;amp;".
                wispr = wispr.Replace("&", "&amp;");
            }
            return wispr;
        }
    }
}
