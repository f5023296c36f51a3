using System.Runtime.InteropServices;
using System.Text;

namespace ZalbeLor.Connectivity.NativeWifi
{
    /// <summary>
    /// DOT11_SSID structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Dot11Ssid
    {
        public uint SSIDLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SSID;

        /// <summary>
        /// The SSID's first SSIDLength bytes, decoded with the system ANSI code page.
        /// </summary>
        public string AsString()
        {
            return Encoding.Default.GetString(SSID, 0, (int) SSIDLength);
        }
    }

    /// <summary>
    /// WLAN_ASSOCIATION_ATTRIBUTES structure (the members the program reads)
    /// </summary>
    public struct WlanAssociationAttributes
    {
        public Dot11Ssid dot11Ssid;
    }

    /// <summary>
    /// WLAN_CONNECTION_ATTRIBUTES structure (the members the program reads)
    /// </summary>
    public struct WlanConnectionAttributes
    {
        public WlanAssociationAttributes wlanAssociationAttributes;
    }

    /// <summary>
    /// WLAN_PROFILE_INFO structure (the members the program reads)
    /// </summary>
    public struct WlanProfileInfo
    {
        public string profileName;
    }

    /// <summary>
    /// WLAN_AVAILABLE_NETWORK structure (the members the program reads)
    /// </summary>
    public struct WlanAvailableNetwork
    {
        public Dot11Ssid dot11Ssid;
    }

    /// <summary>
    /// WLAN_CONNECTION_NOTIFICATION_DATA structure (the program reads none of its members)
    /// </summary>
    public struct WlanConnectionNotificationData
    {
    }
}
