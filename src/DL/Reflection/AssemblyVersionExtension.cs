using System;
using System.Reflection;

namespace ZalbeLor.DL.Reflection
{
    /// <summary>
    /// Provides extension methods for the System.Reflection.Assembly class.
    /// </summary>
    public static class AssemblyVersionExtension
    {
        /// <summary>
        /// Gets the assembly version information.
        /// </summary>
        /// <param name="a">The assembly object from which the assembly version information should be retrieved</param>
        /// <returns>The assembly version as a string of the form "Major.Minor.Build.Revision"</returns>
        public static string GetVersionString(this Assembly a)
        {
            return (a.GetName().Version.ToString());
        }
    }
}
