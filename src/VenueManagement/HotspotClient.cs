/*
 * Fetches the operator's hotspot list as JSON from the cloud API, using a new WebClient for each
 * call, and reports the outcome through one of two events. The download runs asynchronously. Its
 * completion handler raises HotSpotUpdateFailed with a localized network error or a parse error
 * text, or HotSpotUpdateCompleted with the deserialized list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Resources;
using Newtonsoft.Json;
using NLog;
using ZalbeLor.ProgramResources;
using ZalbeLor.Utils;

namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// Downloads the operator's hotspot list from the web based API.
    /// </summary>
    class HotspotClient : IHotspotClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ResourceManager _languageStrings;

        public HotspotClient()
        {
            _languageStrings = new ResourceManager(
                "ZalbeLor.ProgramResources.Languages.LanguageResources",
                Assembly.GetExecutingAssembly());
        }

        public event CloudHotSpotClientCompletedEventHandler HotSpotUpdateCompleted;
        public event CloudHotSpotClientFailedEventHandler HotSpotUpdateFailed;

        public void GetHotspotsFromCloudApi()
        {
            Logger.Debug("Downloading hotspots from " + CloudDefinitions.HotspotsUrl);
            var hotspotClient = new WebClient();
            hotspotClient.Headers.Add("User-Agent", UserAgentStringBuilder.GetUserAgentString());
            hotspotClient.DownloadStringCompleted += HotspotClientDownloadStringCompleted;
            hotspotClient.DownloadStringAsync(new Uri(CloudDefinitions.HotspotsUrl));
        }

        void HotspotClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Network and HTTP errors arrive in e.Error; reading e.Result in that case would
            // throw, so the handler returns first.
            if (e.Error != null)
            {
                HotSpotUpdateFailed(this, _languageStrings.GetString("NetworkError"));
                return;
            }
            List<CloudHotSpot> hotspots;
            try
            {
                // A response that JSON.NET cannot map to a list of CloudHotSpot, such as malformed
                // JSON, becomes a failure event. A body of "null" deserializes to a null list.
                hotspots = JsonConvert.DeserializeObject<List<CloudHotSpot>>(e.Result);
            }
            catch (Exception)
            {
                HotSpotUpdateFailed(this, "Error parsing hotspots");
                return;
            }
            HotSpotUpdateCompleted(this, hotspots);
        }
    }
}
