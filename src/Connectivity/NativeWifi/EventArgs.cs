/*
 * Declares managed mirrors of Native Wifi structures and the callback shapes that pass them on;
 * field order follows the native layout, so reordering or adding fields breaks marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalbeLor.Connectivity.NativeWifi
{
    /// <summary>
    /// WLAN_NOTIFICATION_DATA structure
    /// </summary>
    public struct WlanNotificationData
    {
        public WlanNotificationSource notificationSource;

        /// <summary>
        /// Read together with notificationSource, since a code only has meaning within its source.
        /// </summary>
        public int notificationCode;

        public Guid interfaceGuid;

        public int dataSize;

        /// <summary>
        /// Points to an unmanaged payload of dataSize bytes whose type follows the source and code,
        /// so it must be marshalled by hand.
        /// </summary>
        public IntPtr dataPtr;        
    }

    /// <summary>
    /// WLAN_SECURITY_ATTRIBUTES structure
    /// </summary>
    public struct WlanSecurityAttributes
    {
        /// <summary>
        /// Marshalled as a four-byte Win32 BOOL rather than a one-byte value.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool securityEnabled;
        [MarshalAs(UnmanagedType.Bool)]
        public bool oneXEnabled;
        public Dot11AuthAlgorithm dot11AuthAlgorithm;
        public Dot11CipherAlgorithm dot11CipherAlgorithm;
    }
    
    /// <summary>
    /// WLAN_CONNECTION_NOTIFICATION_DATA structure.
    /// Contains information for wireless connection notifications.
    /// </summary>
    public struct WlanConnectionParameters
    {
        public WlanConnectionMode wlanConnectionMode;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String profile;
        /// <summary>
        /// These are unmanaged pointers, not managed copies.
        /// </summary>
        public IntPtr dot11SsidPtr;
        public IntPtr desiredBssidListPtr;
        public Dot11BssType dot11BssType;
        public WlanConnectionFlags flags;
    }
    
    public delegate void WlanReasonNotificationEventHandler(WlanNotificationData notifyData, WlanReasonCode reasonCode);

    public delegate void WlanNotificationEventHandler(WlanNotificationData notifyData);
    
    public delegate void WlanConnectionNotificationEventHandler(WlanNotificationData notifyData, WlanConnectionNotificationData connNotifyData);

}
