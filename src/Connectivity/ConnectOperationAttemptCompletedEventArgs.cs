using System;

namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// Provides data about a completed connect operation attempt
    /// </summary>
    public class ConnectOperationAttemptCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The gateway's reply message.
        /// </summary>
        public string ResponseMessage { get; set; }

        public ConnectionOperationResult ConnectionResult { get; set; }
    }
}
