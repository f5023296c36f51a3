using System.Linq;

namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// Communicates with the web based API and retrieves venues from it.
    /// </summary>
    public interface IHotspotClient
    {
        event CloudHotSpotClientCompletedEventHandler HotSpotUpdateCompleted;
        event CloudHotSpotClientFailedEventHandler HotSpotUpdateFailed;

        /// <summary>
        /// Returns void; the hotspot list arrives only via HotSpotUpdateCompleted or
        /// HotSpotUpdateFailed.
        /// </summary>
        void GetHotspotsFromCloudApi();
    }
}
