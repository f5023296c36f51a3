/*
 * Tracks whether the machine reaches the internet through its first Wi-Fi interface, and drives
 * WISPr login and logoff on networks whose SSIDs are in the configured list. A refresh request
 * restarts a one-second one-shot timer. When the timer fires, its thread sends a GET with
 * redirects disabled and blocks on a shared reset event. The response callback rereads the WLAN
 * interfaces, classifies the result, raises RefreshStatusCompleted and releases that event. A 302
 * on a listed SSID is parsed for WISPAccessGatewayParam XML and handed to the WISPr client, whose
 * login and logoff events set LoginState and are re-raised to subscribers. Connection
 * notifications from the assigned interface also request a refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using ZalbeLor.Connectivity.NativeWifi;
using ZalbeLor.Connectivity.WiFiProfiling;
using ZalbeLor.Connectivity.Wispr;
using ZalbeLor.ProgramResources;
using ZalbeLor.UpdateManagement;
using ZalbeLor.Utils;
using Microsoft.Win32;
using Ninject;
using NLog;
using WlanClient = ZalbeLor.Connectivity.NativeWifi.WlanClient;
using System.IO;
using System.Xml.Serialization;
using WlanInterface = ZalbeLor.Connectivity.NativeWifi.WlanClient.WlanInterface;
using Timer = System.Timers.Timer;


namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// Disposal releases only the landing-page process object; the timer, the WLAN client and the
    /// WISPr subscriptions are left as they are.
    /// </summary>
    public class ConnectionManager : IConnectionManager, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A one-shot 1000 ms timer used as a debounce. Each RefreshConnectionStatus call restarts
        /// it, so a burst of requests produces one check. With no SynchronizingObject set, Elapsed
        /// runs on a thread-pool thread.
        /// </summary>
        private readonly Timer _refreshConnectionNotificationTimer;
        private readonly IWisprClient _wisprClient;
        /// <summary>
        /// Holds the first interface the WLAN client reports. It is reassigned on every refresh,
        /// and is null when there are no interfaces or the refresh threw.
        /// </summary>
        private WlanInterface _assignedWlanInterface;
        /// <summary>
        /// Together with _lastConnectedSsid, this is compared against each new result in
        /// FinalizeInternetCheckResult to decide whether the status changed.
        /// </summary>
        private ConnectionStatus _lastConnectionStatus;
        private string _lastConnectedSsid;
        /// <summary>
        /// Set only from an http(s) Location header on a 302 received on a listed SSID. While it is
        /// null or empty, LaunchLandingPage does nothing.
        /// </summary>
        private string _landingPageUrl;
        /// <summary>
        /// Opened in the shell when a login reply says no product is available. Each usable
        /// redirect either replaces it with the redirect URL (for one particular host) or resets it
        /// to the default products URL.
        /// </summary>
        private string _productPageUrl;
        private WlanClient _wlanClient;

        private Process _landingPageProcess;
        private ProcessStartInfo _landingPageProcessStartInfo;
        /// <summary>
        /// True from a successful browser start until that process's Exited event. While true, a
        /// new successful login only brings the existing window forward.
        /// </summary>
        private bool _landingPageIsOpen;
        private readonly ResourceManager _languageStrings;
        /// <summary>
        /// Trimmed SSIDs the user answered No for. The list lives only in memory, so the prompt for
        /// those SSIDs stays suppressed until a new instance is created.
        /// </summary>
        private List<String> _userDeniedCloudProfiles;

        /// <summary>
        /// Static, so it is shared by all instances. It is reset before each probe, set by the
        /// response callback on each of its return paths, and waited on without a timeout by the
        /// timer thread.
        /// </summary>
        private static readonly ManualResetEvent HttpRequestReset = new ManualResetEvent(false);

        [Inject]
        public ConnectionManager(IWisprClient newWisprClient)
        {
            CurrentInternetStatus = InternetStatus.Disconnected;
            _lastConnectionStatus = ConnectionStatus.NoConnection;
            _lastConnectedSsid = "";
            _landingPageIsOpen = false;
            _userDeniedCloudProfiles = new List<string>();

            _wisprClient = newWisprClient;
            // The resource base name must match the embedded language resources. All user-facing
            // text here, including the SSID placeholder messages, comes from it.
            _languageStrings =
                new ResourceManager("ZalbeLor.ProgramResources.Languages.LanguageResources",
                                    Assembly.GetExecutingAssembly());
            // The handlers are subscribed before any Login or Logoff can be issued, so every WISPr
            // result reaches LoginState.
            _wisprClient.LoginCompleted += WisprClientLoginCompleted;
            _wisprClient.LoginFailed += WisprClientLoginFailed;
            _wisprClient.LogoffCompleted += WisprClientLogoffCompleted;
            _wisprClient.LogoffFailed += WisprClientLogoffFailed;

            // AutoReset false makes each start fire exactly once. The Stop call leaves the timer
            // idle until the first refresh request.
            _refreshConnectionNotificationTimer = new Timer();
            _refreshConnectionNotificationTimer.Interval = 1000;
            _refreshConnectionNotificationTimer.AutoReset = false;
            _refreshConnectionNotificationTimer.Elapsed += RefreshConnectionTimerTimeout;
            _refreshConnectionNotificationTimer.Stop();


            _productPageUrl = CloudDefinitions.CloudProductsUrl;

            try
            {
                // Reads the interfaces up front so that ConnectedSsid and WiFiMacAddress have an
                // interface before the first probe. This call can also show the new-network prompt
                // during construction.
                RefreshWlanInterface("ConnectionManager:Constructor");
            }
            catch (Exception)
            {
                // Major version 5 (Windows XP and Server 2003) selects a separate message key.
                MessageBox.Show(Environment.OSVersion.Version.Major == 5
                                    ? _languageStrings.GetString("WlanClientExceptionXP")
                                    : _languageStrings.GetString("WlanClientException"));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Process.Close frees the component's handle only; a browser that is still running
            // keeps running.
            if (disposing && _landingPageProcess != null)
            {
                _landingPageProcess.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        #region IConnectionManager Members

        /// <summary>
        /// Busy from Login or Logoff until a WISPr event arrives. It is also forced to LoggedOut by
        /// a status change or by a 302 on a listed SSID.
        /// </summary>
        public LoginStatus LoginState { get; private set; }
        /// <summary>
        /// Checking while a probe is in flight. FinalizeInternetCheckResult is the only place that
        /// moves it off Checking, which re-enables later probes.
        /// </summary>
        public InternetStatus CurrentInternetStatus { get; private set; }

        /// <summary>
        /// Returns either the real SSID or localized placeholder text. Both feed change detection
        /// and the ValidSSIDList lookup. Any exception while querying the native connection yields
        /// the NetworkError text.
        /// </summary>
        public string ConnectedSsid
        {
            get
            {
                try
                {
                    if (_assignedWlanInterface == null)
                    {
                        return _languageStrings.GetString("NoInterface");
                    }

                    if (_assignedWlanInterface.InterfaceState != WlanInterfaceState.Connected)
                    {
                        return _languageStrings.GetString("WlanNotConnected");
                    }

                    // CurrentConnection queries the native stack on each read. A disconnect
                    // between the state check and this line throws and falls into the catch.
                    Dot11Ssid ssid = _assignedWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                    return (ssid.AsString());
                }
                catch
                {
                    return _languageStrings.GetString("NetworkError");
                }
            }
        }

        /// <summary>
        /// PhysicalAddress.ToString gives uppercase hex with no separators, for example
        /// 001A2B3C4D5E. The same placeholder is returned for a missing interface and for any
        /// error.
        /// </summary>
        public string WiFiMacAddress
        {
            get
            {
                try
                {
                    if (_assignedWlanInterface == null)
                    {
                        return "MAC Unavailable";
                    }

                    return (_assignedWlanInterface.NetworkInterface.GetPhysicalAddress().ToString());
                }
                catch
                {
                    return "MAC Unavailable";
                }
            }
        }

        /// <summary>
        /// RefreshStatusCompleted is raised from the probe callbacks on pool threads, not on the
        /// thread that called RefreshConnectionStatus. LoginAttempt events come from the WISPr
        /// client's event handlers.
        /// </summary>
        public event ConnectionOperationAttemptCompletedEventHandler LoginAttemptCompleted;
        public event ConnectionOperationAttemptFailedEventHandler LoginAttemptFailed;
        public event ConnectionOperationAttemptCompletedEventHandler LogoffAttemptCompleted;
        public event ConnectionOperationAttemptFailedEventHandler LogoffAttemptFailed;
        public event ConnectionStatusRefreshCompletedEventHandler RefreshStatusCompleted;

        /// <summary>
        /// Toggling Enabled and then calling Stop/Start both restart the full interval. Example:
        /// requests at 0, 400 and 900 ms produce a single check at about 1900 ms.
        /// </summary>
        public void RefreshConnectionStatus(string caller)
        {
            Logger.Debug(caller + " is requesting a connection status refresh.");

            //Reset out Timer;
            _refreshConnectionNotificationTimer.Enabled = false;
            _refreshConnectionNotificationTimer.Enabled = true;

            _refreshConnectionNotificationTimer.Stop();
            _refreshConnectionNotificationTimer.Start();
        }

        #endregion

        /// <summary>
        /// Called only after a successful login. It does nothing without a URL, refocuses an
        /// already open page, or starts the default browser on the URL.
        /// </summary>
        private void LaunchLandingPage()
        {
            if (String.IsNullOrEmpty(_landingPageUrl))
            {
                Logger.Debug("Cannot launch landing page: No url specified");
                return;
            }

            // The flag is cleared only by the Exited event, so a page closed before
            // EnableRaisingEvents took effect would keep this branch active.
            if (_landingPageIsOpen)
            {
                Logger.Trace("Landing page is already open. Bringing existing to foreground");
                if (_landingPageProcess != null)
                {
                    try
                    {
                        // MainWindowHandle throws InvalidOperationException once the process has
                        // exited; that case is logged and ignored.
                        NativeMethods.SetForegroundWindow(_landingPageProcess.MainWindowHandle);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger.WarnException("Problem focusing landing page", ex);
                    }
                }
                return;
            }

            try
            {
                Logger.Debug("Launching landing page with url: " + _landingPageUrl);

                // The previous process object is disposed before it is replaced, so its Exited
                // handler no longer holds it.
                if (_landingPageProcess != null)
                {
                    _landingPageProcess.Dispose();
                }
                _landingPageProcess = new Process();

                // Throws when the HTTP open-command key or its value is missing. The catch below
                // logs this and leaves _landingPageIsOpen false.
                string browserPath = GetDefaultBrowser();

                // The URL is wrapped in quotes so that spaces or ampersands in it stay one
                // argument.
                _landingPageProcessStartInfo = new ProcessStartInfo(browserPath, "-nomerge \"" + _landingPageUrl + "\"");

                _landingPageProcess.StartInfo = _landingPageProcessStartInfo;
                // Exited is raised only when EnableRaisingEvents is true. Without it,
                // _landingPageIsOpen would never be cleared and later logins would only try to
                // refocus.
                _landingPageProcess.EnableRaisingEvents = true;
                _landingPageProcess.Exited += LandingPageClosedEvent;
                _landingPageProcess.Start();

                // Set only after Start returns, so a failed start leaves the next login free to
                // try again.
                _landingPageIsOpen = true;
            }
            catch (Exception ex)
            {
                Logger.WarnException("Failed to launch landing page", ex);
            }
        }

        private void LandingPageClosedEvent(object sender, EventArgs landingPageArgs)
        {
            Logger.Info("Landing page was closed");
            _landingPageIsOpen = false;
        }

        /// <summary>
        /// Runs on a pool thread and blocks it until the response callback sets HttpRequestReset. A
        /// login in progress or a probe already running skips the check, and nothing reschedules
        /// it.
        /// </summary>
        private void RefreshConnectionTimerTimeout(Object source, ElapsedEventArgs args)
        {
            Logger.Debug("Ready to check connection");

            if (LoginState != LoginStatus.Busy && CurrentInternetStatus != InternetStatus.Checking)
            {
                CurrentInternetStatus = InternetStatus.Checking;

                // The test URL is expected to answer directly when the internet is reachable. A
                // captive portal answers instead with a 302.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(CloudDefinitions.ConnectionTestUrl);
                // With redirects disabled, a portal's 302 arrives as StatusCode Found and its body
                // and Location header can be read. Following the redirect would hide both.
                webRequest.AllowAutoRedirect = false;
                webRequest.Method = "GET";
                webRequest.UserAgent = UserAgentStringBuilder.GetUserAgentString();
                var state = new HttpRequestState {Request = webRequest};

                Logger.Debug("Making internet check request to server....");
                // The event is reset before BeginGetResponse, so a Set from a callback that
                // completes very quickly cannot be wiped out afterwards.
                HttpRequestReset.Reset();

                // The state object carries the request to InternetCheckClient_ResponseCallback,
                // which ends the request and classifies the result.
                IAsyncResult result = webRequest.BeginGetResponse(InternetCheckClient_ResponseCallback, state);

                Logger.Debug("Waiting for server response...");
                // If the async handle is not signalled within 10000 ms, the timeout callback runs
                // once with the request as its state and aborts it. The aborted request then
                // completes through the response callback's exception path.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, InternetCheckClient_TimeoutCallback,
                                                        webRequest, 10000, true);
                // No timeout here: this wait ends only when the response callback sets the event.
                HttpRequestReset.WaitOne();

                if (state.Response != null)
                {
                    state.Response.Close();
                }
            }
            else if (LoginState == LoginStatus.Busy)
            {
                Logger.Debug("Not checking connection - A Login operation is occurring.");
            }
            else if (CurrentInternetStatus == InternetStatus.Checking)
            {
                Logger.Debug("Already checking connection status. Skipping this request.");
            }
        }

        /// <summary>
        /// A second call while Busy is dropped. The Busy state also makes the timer handler skip
        /// connectivity probes until a WISPr event ends it.
        /// </summary>
        public void Login(string username, string password)
        {
            if (LoginState != LoginStatus.Busy)
            {
                LoginState = LoginStatus.Busy;

                Logger.Debug("Attempting to login with user: " + username);
                _wisprClient.Login(username, password);
            }
            else if (LoginState == LoginStatus.Busy)
            {
                Logger.Debug("A login operation is already underway. Skipping this request.");
            }
        }

        /// <summary>
        /// Unlike Login, there is no Busy guard; each call goes to the WISPr client.
        /// </summary>
        public void Logoff()
        {
            LoginState = LoginStatus.Busy;
            _wisprClient.Logoff();
        }

        #region Wireless Interface Handling

        /// <summary>
        /// An overridable factory. RefreshWlanInterface calls it only while _wlanClient is null, so
        /// at most one client is kept between refreshes.
        /// </summary>
        protected virtual WlanClient CreateNewWlanClient()
        {
            return new WlanClient();
        }

        /// <summary>
        /// Returns true when the WLAN service answered, even with zero interfaces, in which case
        /// _assignedWlanInterface becomes null. Returns false on failure. Callers map false to
        /// WindowsNotManagingWifi and true with a null interface to an adapter-missing or wired
        /// result.
        /// </summary>
        private bool RefreshWlanInterface(string caller)
        {
            Logger.Debug(caller + " is requesting a refresh of Wireless LAN interfaces");
            try
            {
                // The client is created lazily and reused by every later refresh.
                if (_wlanClient == null)
                {
                    Logger.Debug("Re-assigning new WlanClient");
                    _wlanClient = CreateNewWlanClient();
                }

                WlanInterface[] wlanInterfaces;
                try
                {
                    wlanInterfaces = _wlanClient.GetInterfaces();

                    if (wlanInterfaces.Length > 0)
                    {
                        // This runs on every refresh, including those triggered from
                        // internet-check callbacks. A "new network" prompt can therefore hold up
                        // that check until the user answers. A Yes adds the profile through the
                        // assigned interface, which is set first.
                        _assignedWlanInterface = wlanInterfaces[0];
                        CheckForUnprofiledCloudNetwork(wlanInterfaces[0]);
                    }
                }
                catch (Win32Exception ex)
                {
                    // For native error 6, the binding is rebuilt and the interfaces are read once
                    // more. Any other error, or a second failure, returns false; the assigned
                    // interface has changed only if the error came after the interfaces were read.
                    if (ex.NativeErrorCode == 6)
                    {
                        // Rebuilding the binding reuses the same client object rather than
                        // creating a new one.
                        try
                        {
                            _wlanClient.SetupWlanBinding();
                            Logger.Debug("Set up new WLAN binding");
                            wlanInterfaces = _wlanClient.GetInterfaces();
                            Logger.Debug("Retrieved WLAN interfaces");
                        }
                        catch (Exception ex2)
                        {
                            Logger.WarnException("Wireless LAN", ex2);
                            return false;
                        }
                    }
                    else
                    {
                        Logger.WarnException("Wireless LAN", ex);
                        return false;
                    }
                }

                // The -= before += keeps a single subscription of the handler on this interface
                // object even though it is reassigned on every refresh.
                if (wlanInterfaces.Length > 0)
                {
                    _assignedWlanInterface = wlanInterfaces[0];
                    _assignedWlanInterface.WlanConnectionNotification -= WlanInterface_WlanConnectionNotification;
                    _assignedWlanInterface.WlanConnectionNotification += WlanInterface_WlanConnectionNotification;

                    Logger.Debug("Wireless LAN: " + _assignedWlanInterface.InterfaceState);
                }
                else
                {
                    _assignedWlanInterface = null;
                    Logger.Info("Wireless LAN: No available interfaces");
                }

                return true;
            }
            catch (Exception ex)
            {
                // This also catches anything thrown by the new-network check and its dialog, which
                // likewise clears the interface and reports failure.
                Logger.WarnException("Wlan Error", ex);
                _assignedWlanInterface = null;
                return false;
            }
        }


        #endregion Wireless Interface Handling


        /// <summary>
        /// For every visible network and every listed SSID, asks the user before adding a profile.
        /// The network's decoded SSID must equal the trimmed listed SSID, and that SSID must be
        /// non-blank, have no profile of the same name and not have been declined. The modal box
        /// blocks the calling thread.
        /// </summary>
        private void CheckForUnprofiledCloudNetwork(WlanInterface wlanInterface)
        {
            Logger.Debug("Checking for new unprofiled Cloud networks");
            bool newSsidFound = false;
            // The profile list is read once, so a profile added by a Yes is not seen by later
            // iterations of this same call.
            WlanProfileInfo[] existingProfiles = wlanInterface.GetProfiles();
            // Flags 0 asks for the available network list without extra filtering options.
            foreach (
                WlanAvailableNetwork wlanAvailableNetwork in
                    wlanInterface.GetAvailableNetworkList(0))
            {
                foreach (string validSsid in Properties.Settings.Default.ValidSSIDList)
                {
                    // Only the first SSIDLength bytes of the fixed SSID buffer are decoded, using
                    // the system default code page, and then trimmed.
                    if (Encoding.Default.GetString(wlanAvailableNetwork.dot11Ssid.SSID, 0,
                                                    (int) wlanAvailableNetwork.dot11Ssid.SSIDLength).Trim().Equals(
                                                        validSsid.Trim()) &&
                        !SsidExistsInProfiles(validSsid, existingProfiles) && !String.IsNullOrEmpty(validSsid.Trim()) &&
                        !_userDeniedCloudProfiles.Contains(validSsid.Trim()))
                    {
                        Logger.Info("New Cloud Network Detected: " + validSsid);
                        var result = MessageBox.Show(
                            String.Format(_languageStrings.GetString("ConnectionManager_FoundNewNetwork_Message"),
                                          validSsid),
                            _languageStrings.GetString("ConnectionManager_FoundNewNetwork_Title"),
                            MessageBoxButtons.YesNo);
                        // Yes installs an open profile. No records the trimmed SSID so the same
                        // question is not asked again by this instance.
                        if (result == DialogResult.Yes)
                        {
                            AddNewWirelessProfile(validSsid);
                            newSsidFound = true;
                        }
                        else
                        {
                            _userDeniedCloudProfiles.Add(validSsid.Trim());
                        }
                    }
                }
            }
            // newSsidFound only affects this log line; declined SSIDs do not set it.
            if (!newSsidFound)
            {
                Logger.Debug("No new Cloud networks found");
            }
        }

        /// <summary>
        /// Builds an ESS profile named after the SSID with open authentication, no encryption and
        /// no 802.1X, serializes it to XML and installs it for all users.
        /// </summary>
        private void AddNewWirelessProfile(string ssid)
        {
            // The profile carries the SSID both as plain text and as hex from StringToHexAscii,
            // for example Net becomes 4e6574.
            var ssidStruct = new WLANProfileSSIDConfigSSID {name = ssid, hex = StringToHexAscii(ssid)};
            var ssidConfig = new WLANProfileSSIDConfig {SSID = ssidStruct};
            var msmSecurityAuthEncryption = new WLANProfileMSMSecurityAuthEncryption
                                                {useOneX = false, authentication = "open", encryption = "none"};
            var msmSecurity = new WLANProfileMSMSecurity {authEncryption = msmSecurityAuthEncryption};
            var msm = new WLANProfileMSM {security = msmSecurity};
            var wlanProfile = new WLANProfile {SSIDConfig = ssidConfig, MSM = msm, connectionType = "ESS", name = ssid};

            var sw = new StringWriter();
            var xs = new XmlSerializer(typeof (WLANProfile));
            xs.Serialize(sw, wlanProfile);

            try
            {
                // Any exception, including one from a null assigned interface, is logged here
                // rather than thrown. The returned reason code is only logged.
                WlanReasonCode result = _assignedWlanInterface.SetProfile(WlanProfileFlags.AllUser, sw.ToString(), true);

                Logger.Debug("Added Profile[" + ssid + "] With Result: " + result);
            }
            catch (Exception ex)
            {
                Logger.WarnException("Failed to add profile [" + ssid + "]", ex);
            }
        }


        /// <summary>
        /// The state argument is the request registered in RefreshConnectionTimerTimeout. timedOut
        /// is false when the request finished within 10 s, and then nothing happens here.
        /// </summary>
        private void InternetCheckClient_TimeoutCallback(object sender, bool timedOut)
        {
            if (timedOut)
            {
                Logger.Warn("Internet check timed out");
                var request = sender as HttpWebRequest;
                if (request != null)
                {
                    // Aborting makes the pending EndGetResponse throw. The response callback then
                    // finalizes the check and sets HttpRequestReset.
                    request.Abort();
                }

                // A failed interface refresh is reported immediately as Windows not managing
                // Wi-Fi.
                if (!RefreshWlanInterface("->RefreshConnectionStatus"))
                {
                    FinalizeInternetCheckResult(ConnectionStatus.WindowsNotManagingWifi, InternetStatus.Disconnected, false);
                }
            }
        }

        /// <summary>
        /// Reads the whole body and cuts from the first opening WISPAccessGatewayParam tag to the
        /// end of the first closing tag. Example: an HTML page with the element inside a comment
        /// yields just the element. A missing opening tag makes Substring throw, and null is
        /// returned.
        /// </summary>
        private WISPAccessGatewayParam ExtractWisprRedirectTags(WebResponse webResponseToExtractTagsFrom)
        {
            Logger.Debug("Response is a redirect.");

            // Reading consumes the response stream. The caller only uses headers and ResponseUri
            // afterwards.
            var sr = new StreamReader(webResponseToExtractTagsFrom.GetResponseStream());
            string s = sr.ReadToEnd();

            WISPAccessGatewayParam wisprXml = null;
            var wisprXmlString = "";
            try
            {
                int pFrom = s.IndexOf("<WISPAccessGatewayParam");
                int pTo = s.IndexOf("</WISPAccessGatewayParam>") + "</WISPAccessGatewayParam>".Length;

                wisprXmlString = s.Substring(pFrom, pTo - pFrom);
                // Bare ampersands in portal URLs would make the XML invalid. For example, a=1&b=2
                // becomes a=1&amp;b=2, which deserializes back to a=1&b=2.
                wisprXmlString = wisprXmlString.Replace("&", "&amp;");

                Logger.Debug("Successfully extracted string");
                Logger.Trace(wisprXmlString);

                // Encoding.ASCII turns non-ASCII characters into question marks before
                // deserialization.
                byte[] stringBytes = Encoding.ASCII.GetBytes(wisprXmlString);
                var stream = new MemoryStream(stringBytes);
                var wisprXmlSerializer = new XmlSerializer(typeof (WISPAccessGatewayParam));
                wisprXml = (WISPAccessGatewayParam) wisprXmlSerializer.Deserialize(stream);

                Logger.Debug("Successfully DeSerialized Wispr XML");
            }
            catch (Exception ex)
            {
                Logger.WarnException("Failed to extract Wispr Xml", ex);
            }

            // A null result is still returned. The caller passes it on to UpdateWisprConfig.
            if (wisprXml == null)
            {
                Logger.Warn("Failed to obtain Wispr Login URL");
            }
            else
            {
                Logger.Debug("\tAccess Procedure - " + wisprXml.Redirect.AccessProcedure);
                Logger.Debug("\tLocation Identifier - " + wisprXml.Redirect.AccessLocation);
                Logger.Debug("\tLocation Name - " + wisprXml.Redirect.LocationName);
                Logger.Debug("\tLogin URL - " + wisprXml.Redirect.LoginURL);
                Logger.Debug("\tAbort Login URL - " + wisprXml.Redirect.AbortLoginURL);
                Logger.Debug("\tMessage Type - " + wisprXml.Redirect.MessageType);
                Logger.Debug("\tResponse Code - " + wisprXml.Redirect.ResponseCode);
            }

            return wisprXml;
        }

        /// <summary>
        /// Reports a change when either the status or the SSID text differs from the previous
        /// result. Example: WifiCloud on Net followed by WifiCloud on Net is no change, but a move
        /// to Other is a change and forces LoginState to LoggedOut, even while Busy.
        /// </summary>
        private void FinalizeInternetCheckResult(ConnectionStatus finalStatus, InternetStatus finalInternetStatus,
                                                 bool loginLogoutActionAvailable)
        {
            // ConnectedSsid queries the interface on each read; it is read here and again on the
            // next line.
            bool isChangedStatus = _lastConnectionStatus != finalStatus || _lastConnectedSsid != ConnectedSsid;

            _lastConnectedSsid = ConnectedSsid;
            _lastConnectionStatus = finalStatus;

            // Leaving Checking here is what allows the next timer tick to probe again.
            CurrentInternetStatus = finalInternetStatus;
            if (isChangedStatus)
            {
                LoginState = LoginStatus.LoggedOut;
            }

            // Subscribers receive the status, whether it changed, the internet state, and whether
            // a login or logout action should be offered.
            RefreshStatusCompleted(this,
                                   new ConnectionStatusRefreshCompletedEventArgs(finalStatus, isChangedStatus,
                                                                                 finalInternetStatus,
                                                                                 loginLogoutActionAvailable));
        }

        /// <summary>
        /// Classifies the probe in a fixed order: a request error, a failed interface refresh, no
        /// Wi-Fi adapter, an SSID not in ValidSSIDList, a 302, and finally a plain reply on a
        /// listed SSID. Each return path ends by setting HttpRequestReset to release the timer
        /// thread.
        /// </summary>
        private void InternetCheckClient_ResponseCallback(IAsyncResult result)
        {
            var state = (HttpRequestState) result.AsyncState;
            HttpWebRequest webRequest = state.Request;
            HttpWebResponse webResponse;
            try
            {
                // This throws for timeouts, aborts and non-success status codes; a 302 is not an
                // error here because redirects are disabled.
                webResponse = (HttpWebResponse) webRequest.EndGetResponse(result);
            }
            catch (Exception exception)
            {
                Logger.WarnException("Internet check failed", exception);

                // Every request error is reported as Disconnected. The status only says whether
                // the WLAN stack failed, had no adapter, or simply had no connection.
                if (!RefreshWlanInterface("->RefreshConnectionStatus"))
                {
                    //Windows not managing WIFI
                    FinalizeInternetCheckResult(ConnectionStatus.WindowsNotManagingWifi, InternetStatus.Disconnected,
                                                false);
                }
                else if (_assignedWlanInterface == null)
                {
                    FinalizeInternetCheckResult(ConnectionStatus.WifiAdapterNotAvailable, InternetStatus.Disconnected,
                                                false);
                }
                else
                {
                    FinalizeInternetCheckResult(ConnectionStatus.NoConnection, InternetStatus.Disconnected, false);
                }
                HttpRequestReset.Set();

                return;
            }

            Logger.Debug("Got response from server: " + webResponse.ResponseUri + " with code: " +
                         (int) webResponse.StatusCode);

            // The HTTP result is still used: a 302 is reported as Redirect and anything else as
            // Connected.
            if (!RefreshWlanInterface("->RefreshConnectionStatus"))
            {
                FinalizeInternetCheckResult(ConnectionStatus.WindowsNotManagingWifi,
                                            webResponse.StatusCode == HttpStatusCode.Found
                                                ? InternetStatus.Redirect
                                                : InternetStatus.Connected, false);
                HttpRequestReset.Set();
                webResponse.Close();

                return;
            }

            // A reply with no Wi-Fi interface means the traffic went over another adapter, so it
            // is reported under the same status as a failed WLAN refresh.
            if (_assignedWlanInterface == null)
            {
                Logger.Debug("HTTP Response OK, but no Wi-Fi adapter present. Ethernet?");
                FinalizeInternetCheckResult(ConnectionStatus.WindowsNotManagingWifi,
                                            webResponse.StatusCode == HttpStatusCode.Found
                                                ? InternetStatus.Redirect
                                                : InternetStatus.Connected, false);
                HttpRequestReset.Set();
                webResponse.Close();

                return;
            }

            // The lookup is exact and case-sensitive. When disconnected, ConnectedSsid returns
            // placeholder text, which is matched against the list like any SSID.
            if (!Properties.Settings.Default.ValidSSIDList.Contains(ConnectedSsid))
            {
                Logger.Debug("On a Non-Cloud SSID");
                FinalizeInternetCheckResult(ConnectionStatus.WifiNonCloud,
                                            webResponse.StatusCode == HttpStatusCode.Found
                                                ? InternetStatus.Redirect
                                                : InternetStatus.Connected, false);
                webResponse.Close();
                HttpRequestReset.Set();

                return;
            }

            if (webResponse.StatusCode == HttpStatusCode.Found)
            {
                // Any portal redirect on a listed SSID means the session is not logged in.
                LoginState = LoginStatus.LoggedOut;

                WISPAccessGatewayParam wisprXml = ExtractWisprRedirectTags(webResponse);
                string redirectLocation = webResponse.Headers["Location"];

                string redirectUrl = String.IsNullOrEmpty(redirectLocation)
                                         ? null
                                         : ToWebUrl(webResponse.ResponseUri, redirectLocation);

                // A non-http(s) Location is only logged; the landing and product URLs keep their
                // previous values.
                if (!String.IsNullOrEmpty(redirectLocation) && redirectUrl == null)
                {
                    Logger.Warn("Ignoring redirect that is not an http(s) url: " + redirectLocation);
                }

                if (redirectUrl != null)
                {
                    _landingPageUrl = redirectUrl;
                    Logger.Debug("Got redirect: " + _landingPageUrl);
                    // Redirects to one particular portal host double as the product page. Every
                    // other usable redirect resets the product page to the default.
                    if (redirectUrl.Contains("hospitality.portal-operator.example"))
                    {
                        _productPageUrl = redirectUrl;
                    }
                    else
                    {
                        _productPageUrl = CloudDefinitions.CloudProductsUrl;
                    }
                }
                Logger.Debug("Response contains redirect. Finalizing connection refresh with redirect status");
                // wisprXml may be null here. A login URL found by UpdateWisprConfig means the
                // network requires login; without one the venue has a problem.
                FinalizeInternetCheckResult(
                    _wisprClient.UpdateWisprConfig(wisprXml) ? ConnectionStatus.WifiCloudRequiresLogin : ConnectionStatus.WifiCloudProblemWithVenue,
                    InternetStatus.Redirect, _wisprClient.LoginIsPossible());
                webResponse.Close();
                HttpRequestReset.Set();

                return;
            }

            //NOT a redirect
            FinalizeInternetCheckResult(ConnectionStatus.WifiCloud, InternetStatus.Connected,
                                        _wisprClient.LogoutIsPossible());
            // This point is reached only for a non-302 reply on a listed SSID with a Wi-Fi
            // interface; it is reported as WifiCloud and Connected, with the logout flag from the
            // WISPr client.
            HttpRequestReset.Set();
            webResponse.Close();
        }

        /// <summary>
        /// Resolves url against baseUri, or requires it to be absolute when baseUri is null, and
        /// accepts only http or https results. Example: javascript:x returns null.
        /// </summary>
        private static string ToWebUrl(Uri baseUri, string url)
        {
            Uri uri;
            bool parsed = baseUri != null
                              ? Uri.TryCreate(baseUri, url, out uri)
                              : Uri.TryCreate(url, UriKind.Absolute, out uri);
            if (parsed && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.AbsoluteUri;
            }
            return null;
        }

        private bool EthernetConnected()
        {
            IPGlobalProperties adapterProperties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    NetworkInterfaceType _type = adapter.NetworkInterfaceType;
                }
            }

            Logger.Debug("Ethernet connected");
            return false;
        }

        /// <summary>
        /// Success is either the WISPr success code or a reply containing ALREADY_LOGGED_IN.
        /// Success sets LoggedIn and opens the landing page. Failures are mapped by exact reply
        /// text, with and without a trailing semicolon, and leave LoggedOut.
        /// </summary>
        private void WisprClientLoginCompleted(Object sender, WisprCompletedEventArgs e)
        {
            Logger.Trace(e.RawXML);

            var completedEventArgs = new ConnectOperationAttemptCompletedEventArgs();
            completedEventArgs.ResponseMessage = e.ReplyMessage;

            if (e.ResponseCode == WisprConstants.WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED ||
                e.ReplyMessage.Contains("ALREADY_LOGGED_IN"))
            {
                Logger.Debug("LoginStatus: Logged In");
                LoginState = LoginStatus.LoggedIn;
                LaunchLandingPage();

                completedEventArgs.ConnectionResult = ConnectionOperationResult.Succeeded;
            }
            else
            {
                switch (e.ReplyMessage)
                {
                    case "NO_AVAILABLE_PRODUCT":
                    case "NO_AVAILABLE_PRODUCT;":
                        completedEventArgs.ConnectionResult = ConnectionOperationResult.InvalidProduct;
                        // With a URL, Process.Start goes through the shell, which opens the
                        // registered handler for that scheme.
                        Process.Start(_productPageUrl);
                        break;
                    case "Invalid password":
                    case "Invalid username":
                    case "INVALID_ACCOUNT":
                    case "INVALID_ACCOUNT;":
                        completedEventArgs.ConnectionResult = ConnectionOperationResult.InvalidAccount;
                        break;
                    default:
                        completedEventArgs.ConnectionResult = ConnectionOperationResult.OtherFailure;
                        break;
                }
                Logger.Warn("Login Failed: " + e.ReplyMessage);
                LoginState = LoginStatus.LoggedOut;
            }
            Logger.Debug("Finished Wispr Login Attempt");
            LoginAttemptCompleted(this, completedEventArgs);
        }

        /// <summary>
        /// Reasons not listed in the switch leave Reason at its default value. Subscribers still
        /// receive the event.
        /// </summary>
        private void WisprClientLoginFailed(object sender, WisprClientError reason)
        {
            var failedEventArgs = new ConnectOperationAttemptFailedEventArgs();
            Logger.Debug("Login Attempt Failed");
            LoginState = LoginStatus.LoggedOut;
            switch (reason)
            {
                case WisprClientError.InvalidResponse:
                    failedEventArgs.Reason = FailReason.InvalidResponse;
                    break;
                case WisprClientError.NetworkError:
                    failedEventArgs.Reason = FailReason.NetworkError;
                    break;
                case WisprClientError.NoLogInUrl:
                    failedEventArgs.Reason = FailReason.NoLogInUrl;
                    break;
                default:
                    break;
            }
            LoginAttemptFailed(this, failedEventArgs);
        }

        private void WisprClientLogoffFailed(object sender, WisprClientError reason)
        {
            var failedEventArgs = new ConnectOperationAttemptFailedEventArgs();
            // A failed logoff is treated as leaving the session logged in.
            LoginState = LoginStatus.LoggedIn;
            switch (reason)
            {
                case WisprClientError.InvalidResponse:
                    Logger.Debug("Setting as Invalid Response");
                    failedEventArgs.Reason = FailReason.InvalidResponse;
                    break;
                case WisprClientError.NetworkError:
                    Logger.Debug("Setting as Network Error");
                    failedEventArgs.Reason = FailReason.NetworkError;
                    break;
                case WisprClientError.NoLogOutUrl:
                    failedEventArgs.Reason = FailReason.NoLogOutUrl;
                    Logger.Debug("Setting as No Logout URL");
                    break;
                default:
                    break;
            }
            LogoffAttemptFailed(this, failedEventArgs);
            Logger.Warn("Logoff failed: " + reason);
        }

        /// <summary>
        /// The completed event carries no response message, unlike a completed login.
        /// </summary>
        private void WisprClientLogoffCompleted(object sender, WisprCompletedEventArgs e)
        {
            Logger.Trace(e.RawXML);
            Logger.Debug("LoginStatus: Logged Out");
            LoginState = LoginStatus.LoggedOut;
            var logoutCompleted = new ConnectOperationAttemptCompletedEventArgs();
            LogoffAttemptCompleted(this, logoutCompleted);
        }

        /// <summary>
        /// Native notifications only request a debounced refresh, so a series of association events
        /// leads to one probe.
        /// </summary>
        private void WlanInterface_WlanConnectionNotification(WlanNotificationData notifyData, WlanConnectionNotificationData connNotifyData)
        {
            RefreshConnectionStatus("WlanInterfaceConnectionNotification");
        }

        /// <summary>
        /// Adds an open profile for each given SSID that has no profile with exactly that name,
        /// without asking. It does nothing without an assigned interface. Existing profiles are
        /// read once, so a duplicate SSID in the input is added twice.
        /// </summary>
        public void UpdateWiFiConnectionProfiles(IEnumerable<CloudSsid> cloudSsids)
        {
            if (_assignedWlanInterface == null)
            {
                return;
            }

            WlanProfileInfo[] existingProfiles = _assignedWlanInterface.GetProfiles();
            foreach (CloudSsid cloudSsid in cloudSsids)
            {
                if (SsidExistsInProfiles(cloudSsid.Ssid, existingProfiles))
                {
                    Logger.Debug("WiFi profile [" + cloudSsid.Ssid + "] already exists in Windows WiFi stack.");
                }
                else
                {
                    AddNewWirelessProfile(cloudSsid.Ssid);
                }
            }
        }

        /// <summary>
        /// Compares against profile names, not SSIDs, using exact case-sensitive string equality.
        /// </summary>
        private static bool SsidExistsInProfiles(string ssid, WlanProfileInfo[] existingProfiles)
        {
            foreach (var wlanProfile in existingProfiles)
            {
                if (ssid == wlanProfile.profileName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes each character's UTF-16 code as lowercase hex, padded to at least two digits.
        /// Example: Net gives 4e6574, and a character above 0xFF gives three or four digits. Null
        /// or empty input gives an empty string.
        /// </summary>
        private static string StringToHexAscii(string asciiString)
        {
            string hexString = "";
            if (String.IsNullOrEmpty(asciiString))
            {
                return (hexString);
            }
            foreach (char c in asciiString)
            {
                hexString += String.Format("{0:x2}", (int) c);
            }


            return hexString;
        }

        /// <summary>
        /// Reads the open command registered for the HTTP protocol under HKEY_CLASSES_ROOT.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            return GetRegisteredProgram(@"HTTP\shell\open\command");
        }

        /// <summary>
        /// The program that the registry names under an open command key of HKEY_CLASSES_ROOT.
        /// </summary>
        public static string GetRegisteredProgram(string commandKey)
        {
            RegistryKey browserKey = null;
            try
            {
                browserKey =
                    Registry.ClassesRoot.OpenSubKey(commandKey, false);
                // Takes the default value of the open command, lowercased with quotes
                // removed, and cuts it after the last ".exe". Example: "\"c:\\b\\browser.exe\" --
                // \"%1\"" gives "c:\\b\\browser.exe". A missing key or value throws to the caller.
                string path = browserKey.GetValue(null).ToString().ToLower(CultureInfo.InvariantCulture).Replace("\"", "");
                // A value that already ends in exe after quote removal, such as c:\b\browser.exe,
                // is returned whole.
                if (!path.EndsWith("exe"))
                {
                        path = path.Substring(0, path.LastIndexOf(".exe", System.StringComparison.Ordinal) + 4);
                }
                
                return path;
            }
            finally
            {
                // The key is closed even when reading its value throws, and the exception still
                // reaches the caller.
                if (browserKey != null) browserKey.Close();
            }
        }
    }
}
