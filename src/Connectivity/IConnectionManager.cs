/*
 * Sets the contract for a disposable connection manager: callers start a status refresh, login or
 * logoff and learn the outcome through the matching events rather than return values, while
 * properties expose the current SSID, adapter MAC, login state and internet state.
 */
using Ninject;
using System;
using System.Net.NetworkInformation;
using ZalbeLor.Connectivity.NativeWifi;

namespace ZalbeLor.Connectivity
{
    public interface IConnectionManager : IDisposable
    {
        void RefreshConnectionStatus(String caller);
        void Login(String username, String password);
        void Logoff();
        String ConnectedSsid { get; }
        String WiFiMacAddress { get; }
        LoginStatus LoginState { get; }
        InternetStatus CurrentInternetStatus { get; }
        event ConnectionOperationAttemptCompletedEventHandler LoginAttemptCompleted;
        event ConnectionOperationAttemptFailedEventHandler LoginAttemptFailed;
        event ConnectionOperationAttemptCompletedEventHandler LogoffAttemptCompleted;
        event ConnectionOperationAttemptFailedEventHandler LogoffAttemptFailed;
        event ConnectionStatusRefreshCompletedEventHandler RefreshStatusCompleted;
    }
}
