// STAND-IN: the Windows Native Wifi API (wlanapi.dll), which a machine without Windows does not
// have. It is compiled into the program in place of the real client. The Wi-Fi state is read from
// the plain text file that the environment variable ZALBELOR_WIFI_STATE names, one entry a line:
//   connected=SSID    the network the adapter is connected to (none: disconnected)
//   visible=SSID      a network in range (one line each)
// No file means no Wi-Fi adapter. Saved profiles live in memory only, and a change to the file
// raises WlanConnectionNotification.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Linq;

namespace ZalbeLor.Connectivity.NativeWifi
{
    public class WlanClient
    {
        public const string StateFileVariable = "ZALBELOR_WIFI_STATE";

        private readonly string _stateFile = Environment.GetEnvironmentVariable(StateFileVariable);
        private WlanInterface _interface;

        public WlanInterface[] GetInterfaces()
        {
            if (String.IsNullOrEmpty(_stateFile) || !File.Exists(_stateFile))
            {
                return new WlanInterface[0];
            }
            if (_interface == null)
            {
                _interface = new WlanInterface(_stateFile);
            }
            return new[] {_interface};
        }

        /// <summary>
        /// The file-backed client holds no native handle, so there is nothing to rebuild.
        /// </summary>
        public void SetupWlanBinding()
        {
        }

        public class WlanInterface
        {
            private readonly string _stateFile;
            private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
            private readonly FileSystemWatcher _stateFileWatch;
            private string _lastState;

            internal WlanInterface(string stateFile)
            {
                _stateFile = stateFile;
                _lastState = ReadState();
                _stateFileWatch = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(stateFile)), Path.GetFileName(stateFile));
                _stateFileWatch.Changed += CheckStateFile;
                _stateFileWatch.Created += CheckStateFile;
                _stateFileWatch.Deleted += CheckStateFile;
                _stateFileWatch.Renamed += CheckStateFile;
                _stateFileWatch.EnableRaisingEvents = true;
            }

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            public WlanInterfaceState InterfaceState
            {
                get { return Entries("connected=").Any() ? WlanInterfaceState.Connected : WlanInterfaceState.Disconnected; }
            }

            public WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    var attributes = new WlanConnectionAttributes();
                    attributes.wlanAssociationAttributes.dot11Ssid = ToDot11Ssid(Entries("connected=").FirstOrDefault() ?? "");
                    return attributes;
                }
            }

            /// <summary>
            /// A real interface of this machine, so that its MAC address can be read.
            /// </summary>
            public NetworkInterface NetworkInterface
            {
                get
                {
                    NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
                    return all.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ?? all.First();
                }
            }

            public WlanProfileInfo[] GetProfiles()
            {
                lock (_profiles)
                {
                    return _profiles.Keys.Select(name => new WlanProfileInfo {profileName = name}).ToArray();
                }
            }

            public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
            {
                return Entries("visible=").Select(ssid => new WlanAvailableNetwork {dot11Ssid = ToDot11Ssid(ssid)}).ToArray();
            }

            /// <summary>
            /// Keeps the profile under the name given in its XML.
            /// </summary>
            public WlanReasonCode SetProfile(WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                XElement profile = XDocument.Parse(profileXml).Root;
                string name = profile.Element(profile.Name.Namespace + "name").Value;
                lock (_profiles)
                {
                    _profiles[name] = profileXml;
                }
                return WlanReasonCode.Success;
            }

            private string ReadState()
            {
                try
                {
                    return File.ReadAllText(_stateFile);
                }
                catch (IOException)
                {
                    return "";
                }
            }

            private IEnumerable<string> Entries(string prefix)
            {
                return ReadState().Split('\n').Select(line => line.Trim())
                                  .Where(line => line.StartsWith(prefix) && line.Length > prefix.Length)
                                  .Select(line => line.Substring(prefix.Length));
            }

            private static Dot11Ssid ToDot11Ssid(string ssid)
            {
                var ssidStruct = new Dot11Ssid {SSID = new byte[32]};
                byte[] bytes = Encoding.Default.GetBytes(ssid);
                ssidStruct.SSIDLength = (uint) Math.Min(bytes.Length, 32);
                Array.Copy(bytes, ssidStruct.SSID, ssidStruct.SSIDLength);
                return ssidStruct;
            }

            private void CheckStateFile(object sender, FileSystemEventArgs e)
            {
                string current = ReadState();
                if (current == _lastState)
                {
                    return;
                }
                _lastState = current;
                WlanConnectionNotificationEventHandler handler = WlanConnectionNotification;
                if (handler != null)
                {
                    handler(new WlanNotificationData(), new WlanConnectionNotificationData());
                }
            }
        }
    }
}
