/*
 * Fetches the list of valid SSIDs from a cloud URL in the background and reports the outcome
 * through a Completed or a Failed event. Start sets Busy and begins an asynchronous download on a
 * new WebClient. The completion handler clears Busy, deserializes the JSON into CloudSsid entries
 * and raises exactly one of the two events.
 */
using System;
using System.Net;
using NLog;
using Newtonsoft.Json;
using ZalbeLor.ProgramResources;
using System.Resources;
using System.Reflection;
using ZalbeLor.Utils;
using System.Collections.Generic;


namespace ZalbeLor.UpdateManagement
{
    class CloudSsidClient : ISSIDClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        ResourceManager _languageStrings;

        public CloudSsidClient() {
            _languageStrings = new ResourceManager(
                "ZalbeLor.ProgramResources.Languages.LanguageResources",
                Assembly.GetExecutingAssembly());
        }

        public event CloudSsidClientCompletedEventHandler Completed;
        public event CloudSsidClientFailedEventHandler Failed;

        public bool Busy { get; private set; }

        /// <summary>
        /// Busy is set before the request begins, so a second Start while a download is pending is
        /// logged and dropped rather than starting a parallel download.
        /// </summary>
        public void Start() {
            if (Busy) {
                Logger.Debug("Already performing an SSID check. Skipping");
                return;
            }
            Busy = true;
            var ssidClient = new WebClient();
            ssidClient.Headers.Add("User-Agent", UserAgentStringBuilder.GetUserAgentString());
            ssidClient.DownloadStringCompleted += SsidClientDownloadStringCompleted;
            ssidClient.DownloadStringAsync(new Uri(CloudDefinitions.SsidUpdateUrl));
        }

        void SsidClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
            // Busy is cleared before either event is raised, so a subscriber can call Start again
            // from inside its handler.
            Busy = false;
            if (e.Error != null) {
                Failed(this, _languageStrings.GetString("NetworkError"));
                return;
            }
            List<CloudSsid> ssids;
            try {
                // Result is read only after Error has been checked. Any exception from malformed
                // JSON becomes a Failed event instead of propagating out of the callback.
                ssids = JsonConvert.DeserializeObject<List<CloudSsid>>(e.Result);
            }
            catch (Exception) {
                Failed(this, "Error parsing SSIDs");
                return;
            }
            // Completed is raised only with at least one entry. An empty list or a JSON null goes
            // to Failed, so the saved list is never replaced by an empty one.
            if (ssids == null || ssids.Count == 0) {
                Failed(this, "No SSIDs Found");
                return;
            }
            Completed(this, ssids);

        }
    }

    /// <summary>
    /// Each JSON array element maps to one CloudSsid, and only its Ssid property is read.
    /// </summary>
    public class CloudSsid
    {
        public string Ssid { get; set; }
       
    }
}
