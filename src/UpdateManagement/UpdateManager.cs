/*
 * Runs the periodic update work: each check refreshes the saved SSID list through ISSIDClient and,
 * if a gating rule allows, downloads the update feed with one reused web client. SSID results
 * replace ValidSSIDList in application settings and are saved at once; SSID failures are only
 * logged. A successful feed response is parsed as UpdateResponseAppCast and shown through its
 * dialog. _notificationState links the calls: it blocks new checks while a dialog is open, decides
 * whether "no update" results and errors are shown, and is set from the dialog's return value. The
 * event handlers are attached once in the constructor and serve every later check.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using ZalbeLor.Connectivity;
using ZalbeLor.ProgramResources;
using ZalbeLor.Utils;
using NLog;
using Ninject;
using ZalbeLor.Properties;
using ZalbeLor.UpdateManagement.UpdateResponses;
using System.Collections.Generic;



namespace ZalbeLor.UpdateManagement
{
    class UpdateManager : IUpdateManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISSIDClient _ssidClient;
        private readonly IConnectionManager _connectionManager;
        private readonly IFCWebclient _updateCheckClient;
        private readonly string _updateCheckUrl;
        private readonly ResourceManager _languageStrings;

        /// <summary>
        /// Stays true until the first download is started, so the first call checks no matter how
        /// recently an update was declined.
        /// </summary>
        private bool _firstCheck;
        /// <summary>
        /// Holds one of UserInitiatedCheckOnly, AlwaysShow or DialogCurrentlyDisplayed. It controls
        /// whether background checks run, whether their results are shown, and whether a new check
        /// may start.
        /// </summary>
        private UpdateNotificationState _notificationState;

        /// <summary>
        /// The header and completion handler are attached once to the single update client here. A
        /// new instance starts in UserInitiatedCheckOnly with _firstCheck set.
        /// </summary>
        [Inject]
        public UpdateManager(IFCWebclient updateWebClient, IConnectionManager connectionManager, ISSIDClient ssidClient)
        {
            _updateCheckClient = updateWebClient;
            _updateCheckUrl = CloudDefinitions.ZalbeLorUpdateUrl;
            _updateCheckClient.Headers.Add("User-Agent", UserAgentStringBuilder.GetUserAgentString());
            _updateCheckClient.DownloadStringCompleted += UpdateCheckClientDownloadStringCompleted;
            _languageStrings = new ResourceManager(
                "ZalbeLor.ProgramResources.Languages.LanguageResources",
                Assembly.GetExecutingAssembly());
           
            _connectionManager = connectionManager;
            _ssidClient = ssidClient;
            _ssidClient.Completed += SsidUpdate_Completed;
            _ssidClient.Failed += SsidUpdate_Failed;

            _firstCheck = true;
            _notificationState = UpdateNotificationState.UserInitiatedCheckOnly;
        }

        /// <summary>
        /// Settings store the list as a StringCollection, so only the Ssid strings are copied out.
        /// </summary>
        void SsidUpdate_Completed(object sender, List<CloudSsid> cloudSsids) {
            var ssids = new StringCollection();
            foreach (var cloudSsid in cloudSsids) {
                ssids.Add(cloudSsid.Ssid);
            }

            if (Logger.IsDebugEnabled)
            {
                var debugStringBuilder = new StringBuilder();
                foreach (var ssid in ssids)
                {
                    debugStringBuilder.Append(ssid).Append(", ");
                }
                // This drops the trailing ", ", so ["a","b"] becomes "a, b, " and then "a, b".
                // CloudSsidClient raises Completed only with at least one entry, so there are
                // always two characters to remove.
                debugStringBuilder.Remove(debugStringBuilder.Length - 2, 2);
                Logger.Debug("Server returned SSIDs: {0}", debugStringBuilder);
            }

            // The whole saved list is replaced, not merged, and Save writes it to storage straight
            // away.
            Settings.Default.ValidSSIDList = ssids;
            Settings.Default.Save();
            Logger.Debug("SSID list update succeeded.");
        }

        /// <summary>
        /// The previously saved list is left unchanged.
        /// </summary>
        void SsidUpdate_Failed(object sender, string reason) {
            Logger.Debug("SSID list update failed: " + reason);
        }

        public void CheckForUpdateAsBackgroundProcess(bool forceShowAllNotifications)
        {

            // This return also skips the SSID refresh, so nothing is fetched while a dialog is
            // open.
            if (_notificationState == UpdateNotificationState.DialogCurrentlyDisplayed)
            {
                Logger.Debug("An update dialog is already being shown.");
                return;
            }

            Logger.Debug("Performing SSID list update");
            // The SSID refresh is not gated by the decline rule below. It runs on every call that
            // gets past the dialog check, and CloudSsidClient ignores the call if it is already
            // busy.
            _ssidClient.Start();

            if (forceShowAllNotifications)
            {
                _notificationState = UpdateNotificationState.AlwaysShow;
                Logger.Debug("Setting notification state to always show");
            }

            var daysSinceDeclinedUpdate = DateTime.Now.Subtract(Settings.Default.LastAppUpdateDecline);
            Logger.Debug("Last declined app update was " + daysSinceDeclinedUpdate.Days + " days, " + daysSinceDeclinedUpdate.Hours + " hours and " + daysSinceDeclinedUpdate.Minutes + " minutes ago.");
            // A check runs on the first call, while the state is AlwaysShow (as a forced call sets
            // it), or when Days exceeds 1. A decline 1 day and 23 hours ago gives Days = 1 and no
            // check; 2 full days gives one.
            if (_firstCheck || _notificationState == UpdateNotificationState.AlwaysShow || daysSinceDeclinedUpdate.Days > 1)
            {
                // The flag is cleared before the request, so a failed first request does not
                // bypass the decline rule on later calls.
                _firstCheck = false;
                Logger.Debug("Checking for updates from {0}", _updateCheckUrl);
                try
                {
                    _updateCheckClient.DownloadStringAsync(new Uri(_updateCheckUrl));
                }
                catch (NotSupportedException)
                {
                    Logger.Warn("An update check is already occuring.");
                }
            }
        }

        private void UpdateCheckClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Logger.Debug("Current notification state: " + _notificationState);

            if (e.Error != null)
            {
                Logger.WarnException("Failed to check for updates: ", e.Error);
                // The failure is shown only when the state was AlwaysShow, as a forced check sets
                // it. The state is then reset to UserInitiatedCheckOnly whatever it was.
                if (_notificationState == UpdateNotificationState.AlwaysShow)
                {
                    MessageBox.Show(_languageStrings.GetString("UpdateManager_NoUpdates"), _languageStrings.GetString("UpdateManager_NoUpdatesTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                _notificationState = UpdateNotificationState.UserInitiatedCheckOnly;
                return;
            }

            if (_notificationState != UpdateNotificationState.DialogCurrentlyDisplayed)
            {
                // This is read before the state is overwritten at 216, which would otherwise lose
                // AlwaysShow.
                var showResponseDialogBoxEvenIfNoUpdate = _notificationState == UpdateNotificationState.AlwaysShow;
                IUpdateResponse updateResponse = new UpdateResponseAppCast(e.Result);

                Logger.Debug("Setting notification state to dialog displayed");
                // The state is set before the dialog is shown. While the dialog call runs, any
                // CheckForUpdateAsBackgroundProcess call returns early.
                _notificationState = UpdateNotificationState.DialogCurrentlyDisplayed;
                // The return value sets the next state. If it returns true, later checks fall back
                // to the first-call and decline rule. If it returns false, the state becomes
                // AlwaysShow: every later call checks, and its result dialog is shown even when
                // there is no update.
                var silenceNotifications = updateResponse.displayResponseDialog(showResponseDialogBoxEvenIfNoUpdate);
                if (silenceNotifications)
                {
                    Logger.Debug("Setting notification state to User-Invoked only");
                    _notificationState = UpdateNotificationState.UserInitiatedCheckOnly;
                }
                else
                {
                    Logger.Debug("Setting notification state to Always show");
                    _notificationState = UpdateNotificationState.AlwaysShow;
                }
            }
            else {
                // This branch is reached when the state is already DialogCurrentlyDisplayed as the
                // download finishes. The response is then discarded and the state is left
                // unchanged.
                Logger.Debug("An update dialog is already being shown.");
            }
        }

    }
}
