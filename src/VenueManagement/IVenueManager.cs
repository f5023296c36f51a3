using System.Linq;
using System.Net.NetworkInformation;
using ZalbeLor.VenueManagement.PhoneNumbers;


namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// Communicates with the web based API and retrieves venues from it.
    /// </summary>
    /// 
    public interface IVenueManager
    {
        event VenueManagerApiVenueUpdateCompletedEventHandler ApiVenueUpdateCompleted;
        event VenueManagerApiVenueUpdateFailedEventHandler ApiVenueUpdateFailed;

        /// <summary>
        /// Returns the table directly, unlike StartAsyncVenueUpdate, whose result arrives only
        /// through ApiVenueUpdateCompleted or ApiVenueUpdateFailed.
        /// </summary>
        VenueData.VenueDataTableDataTable FetchVenuesFromLocalDataFile();
        void StartAsyncVenueUpdate();
    }
}
