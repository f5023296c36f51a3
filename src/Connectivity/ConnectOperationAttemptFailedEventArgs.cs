using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

using NLog;

namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// Provides data about a failed connect operation attempt
    /// </summary>
    public class ConnectOperationAttemptFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Reason why the connection attempt has failed.
        /// </summary>
        public FailReason Reason
        {
            // Set by whoever raises the event; nothing here gives it a value.
            get;
            set;
        }
    }
}
