namespace ZalbeLor.ProgramResources
{
    /// <summary>
    /// The operator's URLs that the program composes from the base URLs in CloudDefinitionUrls.resx.
    /// </summary>
    internal partial class CloudDefinitions
    {
        internal static string CloudProductsUrl
        {
            get { return PublicWebsiteBaseUrl + "products"; }
        }

        internal static string ZalbeLorUpdateUrl
        {
            get { return PublicWebsiteBaseUrl + "appcast.xml"; }
        }

        internal static string SsidUpdateUrl
        {
            get { return CloudApiBaseUrl + "ssids"; }
        }

        internal static string HotspotsUrl
        {
            get { return CloudApiBaseUrl + "hotspots"; }
        }

        internal static bool IsProduction
        {
#if RELEASE
            get { return true; }
#else
            get { return false; }
#endif
        }
    }
}
