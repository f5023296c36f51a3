/*
 * Models the WLAN profile XML that Windows takes as a tree of classes for XmlSerializer. The root
 * holds the profile name, SSID configuration, connection type and MSM security settings. Each
 * nested class is anonymous and in the profile namespace, so its elements are written in that
 * namespace under the property names, with no separate type names.
 */
using System.Xml.Serialization;

namespace ZalbeLor.Connectivity.WiFiProfiling
{
    /// <summary>
    /// A Windows WLAN profile, serialized to the profile schema's XML.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    [XmlRoot(Namespace = WLANProfile.ProfileNamespace, IsNullable = false)]
    public class WLANProfile
    {
        public const string ProfileNamespace = "http://www.microsoft.com/networking/WLAN/profile/v1";

        public string name { get; set; }
        public WLANProfileSSIDConfig SSIDConfig { get; set; }
        public string connectionType { get; set; }
        public WLANProfileMSM MSM { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    public class WLANProfileSSIDConfig
    {
        public WLANProfileSSIDConfigSSID SSID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    public class WLANProfileSSIDConfigSSID
    {
        /// <summary>
        /// Property names become element names as they stand, so their lowercase spelling is what
        /// appears in the XML.
        /// </summary>
        public string hex { get; set; }
        public string name { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    public class WLANProfileMSM
    {
        public WLANProfileMSMSecurity security { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    public class WLANProfileMSMSecurity
    {
        public WLANProfileMSMSecurityAuthEncryption authEncryption { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = WLANProfile.ProfileNamespace)]
    public class WLANProfileMSMSecurityAuthEncryption
    {
        public string authentication { get; set; }
        public string encryption { get; set; }
        /// <summary>
        /// XmlSerializer writes a bool as lowercase true or false, the xs:boolean form.
        /// </summary>
        public bool useOneX { get; set; }
    }
}
