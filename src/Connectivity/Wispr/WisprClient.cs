/*
 * Drives a WISPr hotspot login and logoff through two injected web clients, and reports results by
 * raising completion or failure events. UpdateWisprConfig records a login URL from parsed gateway
 * tags. Login posts credentials to that URL, or to the URL last saved in application settings. The
 * upload callback parses the reply and keeps its logoff URL both in memory and in settings. Logoff
 * fetches that URL with a GET, and its callback parses the reply; whenever a request fails or its
 * reply has no parseable WISPr XML, the matching saved URL and timestamp are cleared.
 */
using System;
using System.Net;
using System.Text;
using ZalbeLor.ProgramResources;
using ZalbeLor.Utils;
using Ninject;
using NLog;
using ZalbeLor.Properties;

namespace ZalbeLor.Connectivity.Wispr
{
    public class WisprClient : IWisprClient
    {
        #region ClassVariables
        /// <summary>
        /// Used only for logoff GETs; kept apart from the logon client so each has its own headers
        /// and completion handler.
        /// </summary>
        private readonly IFCWebclient _logOffClient;
        /// <summary>
        /// Used only for login POSTs; its form content type header is set once in the constructor.
        /// </summary>
        private readonly IFCWebclient _logOnClient;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until UpdateWisprConfig sees a login URL; until then Login falls back to the saved
        /// setting.
        /// </summary>
        private Uri _loginUrl;
        /// <summary>
        /// Set only from a successful login reply; Logoff prefers it over the saved setting.
        /// </summary>
        private string _logoffUrl;

        #endregion

        /// <summary>
        /// Accepts a server certificate only when the SSL policy reported no errors; any error,
        /// such as a name mismatch or an untrusted chain, is logged and the connection is refused.
        /// </summary>
        public static bool RejectUntrustedCertificatesCallback(object sender,
          System.Security.Cryptography.X509Certificates.X509Certificate cert,
          System.Security.Cryptography.X509Certificates.X509Chain chain,
          System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            Logger.Debug("Found Untrusted Certificate - Rejecting certificate: " + errors);
            return false;
        }

        [Inject]
        public WisprClient(IFCWebclient newLogOnClient, IFCWebclient newLogOffClient)
        {
            _logOnClient = newLogOnClient;
            _logOnClient.Headers.Add("User-Agent", UserAgentStringBuilder.GetUserAgentString());
            _logOnClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            _logOnClient.Encoding = Encoding.UTF8;
            // Handlers are wired once here, so every asynchronous call on either client ends in
            // the matching completion method below.
            _logOnClient.UploadStringCompleted += LogOnClientUploadStringCompleted;

            _logOffClient = newLogOffClient;
            _logOffClient.Headers.Add("User-Agent", UserAgentStringBuilder.GetUserAgentString());
            _logOffClient.DownloadStringCompleted += LogOffClientDownloadStringCompleted;

            _loginUrl = null;

            if (!CloudDefinitions.IsProduction)
            {
                Logger.Debug("This is a non-production build - setting ZalbeLor to log SSL certificate validation failures");
                // ServicePointManager is process-wide, so this callback applies to every HTTPS
                // request made in the process, not just WISPr traffic.
                ServicePointManager.ServerCertificateValidationCallback = RejectUntrustedCertificatesCallback;
            }
        }

        #region Properties

        /// <summary>
        /// Set true when a login upload starts, and back to false in its completion handler or when
        /// starting the upload throws; Logoff neither checks nor sets it.
        /// </summary>
        public bool Busy { get; set; }

        #endregion

        #region Events

        public event WisprClientCompletedEventHandler LoginCompleted;
        public event WisprClientFailedEventHandler LoginFailed;
        public event WisprClientCompletedEventHandler LogoffCompleted;
        public event WisprClientFailedEventHandler LogoffFailed;

        #endregion

        #region Interface Methods

        public bool LoginIsPossible()
        {
            // True when either the in-memory URL or the saved one exists; it does not check that
            // the saved URL still works.
            return _loginUrl != null || Settings.Default.LastIdentifiedLoginUrl != null;
        }

        public bool LogoutIsPossible()
        {
            return _logoffUrl != null || Settings.Default.LastIdentifiedLogoutUrl != null;
        }

        /// <summary>
        /// Returns true only when the tags carry a login URL. A malformed URL makes the Uri
        /// constructor throw before any setting is written, so the saved URL stays as it was.
        /// </summary>
        public bool UpdateWisprConfig(WISPAccessGatewayParam wisprTags)
        {
            var returnValue = false;
            if (wisprTags == null || wisprTags.Redirect == null)
            {
                Logger.Warn("No Wispr tags. Cannot update Wispr Client Config");
                return false;
            }
            // Set the login URL
            if (wisprTags.Redirect.LoginURL != null)
            {
                _loginUrl = new Uri(wisprTags.Redirect.LoginURL);
                Settings.Default.LastIdentifiedLoginUrl = wisprTags.Redirect.LoginURL;
                Settings.Default.LoginUrlObtainedTimestamp = DateTime.Now;
                // Persisting the URL lets a later run log in before fresh gateway tags are seen.
                Settings.Default.Save();
                returnValue = true;
            }
            else
            {
                Logger.Warn("Wispr tags has no Login URL");
            }
            return returnValue;
        }

        public void Logoff()
        {
            if (string.IsNullOrEmpty(_logoffUrl))
            {
                Logger.Debug("No Logoff URL present in memory. Trying program settings..");
                if (String.IsNullOrEmpty(Settings.Default.LastIdentifiedLogoutUrl))
                {
                    Logger.Info("No Logoff URL in Program Settings. Logout Failed");
                    OnLogoffFailed(WisprClientError.NoLogOutUrl);
                }
                else
                {
                    Logger.Info("Attempting to logoff with last used URL");
                    // MinValue marks a timestamp cleared after a failure, so the age is logged
                    // only for a real stamp.
                    if (Settings.Default.LogoutUrlObtainedTimestamp != DateTime.MinValue)
                    {
                        var age = DateTime.Now.Subtract(Settings.Default.LogoutUrlObtainedTimestamp);
                        Logger.Debug("Note that this URL was obtained " + age.Days + " days, " + age.Hours + " hours and " + age.Minutes + " minutes ago.");
                    }
                    _logOffClient.DownloadStringAsync(new Uri(Settings.Default.LastIdentifiedLogoutUrl));
                }
            }
            else
            {
                Logger.Info("Logging off using Url: " + _logoffUrl);
                _logOffClient.DownloadStringAsync(new Uri(_logoffUrl));
            }
        }

        private void LogOffClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On a network error the saved logoff URL is dropped so a later Logoff does not retry
            // it; the in-memory _logoffUrl is left as it is.
            if (e.Error != null)
            {
                // Reset cached Logout URL
                Settings.Default.LastIdentifiedLogoutUrl = null;
                Settings.Default.LogoutUrlObtainedTimestamp = DateTime.MinValue;

                OnLogoffFailed(WisprClientError.NetworkError);
                return;
            }
            // A null result means the body held no usable WISPr XML, which is treated as a failed
            // logoff.
            var xml = WisprUtil.getWisprXML(e.Result);
            if (xml == null)
            {
                OnLogoffFailed(WisprClientError.InvalidResponse);

                // Reset cached Logout URL
                Settings.Default.LastIdentifiedLogoutUrl = null;
                Settings.Default.LogoutUrlObtainedTimestamp = DateTime.MinValue;
                return;
            }
            
            var eventArgs = new WisprCompletedEventArgs(xml);
            OnLogoffCompleted(eventArgs);
        }

        public void Login(string username, string password)
        {

            // A second Login while an upload is pending returns silently without raising any
            // event.
            if (Busy)
            {
                Logger.Info("A Login/LogOff operation is already taking place. Skipping");
                return;
            }
            Uri logonUrl;
            if (_loginUrl == null || string.IsNullOrEmpty(_loginUrl.ToString()))
            {
                // If no loginURL how about we try loading from settings and then connecting
                Logger.Info("No Login URL present in memory. Trying program settings..");
                
                if (String.IsNullOrEmpty(Settings.Default.LastIdentifiedLoginUrl))
                {
                    Busy = false;
                    Logger.Warn("No Logoff URL in Program Settings. Login Failed");
                    OnLoginFailed(WisprClientError.NoLogInUrl);
                    return;
                }
                Logger.Info("Attempting to log in with last used URL: "+Settings.Default.LastIdentifiedLoginUrl);
                // MinValue means the stamp was cleared after a failure, so no age is logged for
                // it.
                if (Settings.Default.LoginUrlObtainedTimestamp != DateTime.MinValue)
                {
                    var age = DateTime.Now.Subtract(Settings.Default.LoginUrlObtainedTimestamp);
                    Logger.Debug("Note that this URL was obtained " + age.Days + " days, " + age.Hours + " hours and " + age.Minutes + " minutes ago.");
                }
                logonUrl = new Uri(Settings.Default.LastIdentifiedLoginUrl);
            }
            else
            {
                logonUrl = _loginUrl;
            }

            // Set only once a URL has been chosen, so the early returns above never leave the
            // client stuck busy.
            Busy = true;

            // Example: username "a b" and password "p&q" give
            // "UserName=MYCLOUD/a%20b&Password=p%26q"; escaping stops an & or = inside the
            // credentials from splitting fields. Null credentials are sent as empty, and the
            // OriginatingServer value is the login URL text appended as it is.
            var requestQueryString = "button=Login&UserName=MYCLOUD/" + Uri.EscapeDataString(username ?? string.Empty) +
                                     "&Password=" + Uri.EscapeDataString(password ?? string.Empty) +
                                     "&FNAME=0&OriginatingServer=" + logonUrl;

            Logger.Info("Sending request to " + logonUrl);
            try
            {
                // Returns at once; the outcome arrives in LogOnClientUploadStringCompleted. Only a
                // WebException thrown while starting the request is caught here.
                _logOnClient.UploadStringAsync(logonUrl, WebRequestMethods.Http.Post, requestQueryString);
            }
            catch (WebException ex)
            {
                Logger.WarnException("Login failed", ex);
                Busy = false;
                OnLoginFailed(WisprClientError.NetworkError);

                // Reset cached login URL
                Settings.Default.LastIdentifiedLoginUrl = null;
                Settings.Default.LoginUrlObtainedTimestamp = DateTime.MinValue;
            }
        }

        private void LogOnClientUploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first, so that on every path below, including in handlers of the events
            // raised, a new Login can start.
            Busy = false;
            if (e.Error != null)
            {
                Logger.Warn("Upload Failed", e.Error);

                // Reset cached login URL
                Settings.Default.LastIdentifiedLoginUrl = null;
                Settings.Default.LoginUrlObtainedTimestamp = DateTime.MinValue;

                OnLoginFailed(WisprClientError.NetworkError);
                return;
            }
            var xml = WisprUtil.getWisprXML(e.Result);
            if (xml == null)
            {
                Logger.Debug("XML could not be parsed");
                // Reset cached login URL
                Settings.Default.LastIdentifiedLoginUrl = null;
                Settings.Default.LoginUrlObtainedTimestamp = DateTime.MinValue;

                OnLoginFailed(WisprClientError.InvalidResponse);
                return;
            }
            var eventArgs = new WisprCompletedEventArgs(xml);
            // The logoff URL from the reply is kept in memory and persisted, so Logoff can use it
            // in this run or a later one.
            _logoffUrl = eventArgs.LogoffURL;

            Settings.Default.LastIdentifiedLogoutUrl = eventArgs.LogoffURL;
            Settings.Default.LogoutUrlObtainedTimestamp = DateTime.Now;
            // Saved before LoginCompleted is raised, so a handler that calls Logoff finds the URL
            // already in place.
            Settings.Default.Save();

            OnLoginCompleted(eventArgs);
        }

        /// <summary>
        /// Each of these helpers raises its event only when a handler is attached, passing this
        /// client as the sender.
        /// </summary>
        private void OnLoginCompleted(WisprCompletedEventArgs e)
        {
            if (LoginCompleted != null)
            {
                LoginCompleted(this, e);
            }
        }

        private void OnLoginFailed(WisprClientError e)
        {
            if (LoginFailed != null)
            {
                LoginFailed(this, e);
            }
        }

        private void OnLogoffCompleted(WisprCompletedEventArgs e)
        {
            if (LogoffCompleted != null)
            {
                LogoffCompleted(this, e);
            }
        }

        private void OnLogoffFailed(WisprClientError e)
        {
            if (LogoffFailed != null)
            {
                LogoffFailed(this, e);
            }
        }

        #endregion
    }
}
