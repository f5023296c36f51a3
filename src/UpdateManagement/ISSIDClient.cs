using System.Linq;

namespace ZalbeLor.UpdateManagement
{
    /// <summary>
    /// Communicates with the web based API and retrieves cloud SSIDs from it.
    /// </summary>
    public interface ISSIDClient
    {
        /// <summary>
        /// Start returns void, so results reach callers only through Completed or Failed.
        /// </summary>
        bool Busy { get; }

        event CloudSsidClientCompletedEventHandler Completed;
        event CloudSsidClientFailedEventHandler Failed;

        void Start();
    }
}
