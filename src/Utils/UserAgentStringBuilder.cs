using System;
using System.Reflection;
using ZalbeLor.DL.Reflection;

namespace ZalbeLor.Utils
{
    /// <summary>
    /// Builds the User-Agent header sent with every request: the program, its version and the OS.
    /// </summary>
    public static class UserAgentStringBuilder
    {
        public static string GetUserAgentString()
        {
            return "ZalbeLor/" + Assembly.GetExecutingAssembly().GetVersionString() + " (" + Environment.OSVersion + ")";
        }
    }
}
