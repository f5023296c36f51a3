/*
 * Carries the outcome of one connection status refresh to RefreshStatusCompleted handlers: the
 * connection and internet status and two flags. All four are set once through the constructor, and
 * the private setters leave no way to change them afterwards, so every handler of the event reads
 * the same values.
 */
using System;

namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// Provides the outcome of a connection status refresh.
    /// </summary>
    public class ConnectionStatusRefreshCompletedEventArgs : EventArgs
    {
        public ConnectionStatusRefreshCompletedEventArgs(ConnectionStatus connectionStatus, bool isChangedStatus,
                                                         InternetStatus internetStatus,
                                                         bool loginLogoutActionAvailable)
        {
            ConnectionStatus = connectionStatus;
            IsChangedStatus = isChangedStatus;
            InternetStatus = internetStatus;
            LoginLogoutActionAvailable = loginLogoutActionAvailable;
        }

        public ConnectionStatus ConnectionStatus { get; private set; }
        public bool IsChangedStatus { get; private set; }
        public InternetStatus InternetStatus { get; private set; }
        public bool LoginLogoutActionAvailable { get; private set; }
    }
}
