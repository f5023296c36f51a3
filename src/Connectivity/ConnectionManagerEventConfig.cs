/*
 * Declares the handler signatures for status refresh completion and for completed or failed login
 * and logoff attempts; each passes the sender plus a typed argument object.
 */
namespace ZalbeLor.Connectivity
{
    public delegate void ConnectionStatusRefreshCompletedEventHandler(object sender, ConnectionStatusRefreshCompletedEventArgs refreshEventArgs);    
    public delegate void ConnectionOperationAttemptCompletedEventHandler(object sender, ConnectOperationAttemptCompletedEventArgs completedEventArgs);
    public delegate void ConnectionOperationAttemptFailedEventHandler(object sender, ConnectOperationAttemptFailedEventArgs failedEventArgs);
}
