/*
 * Drives the program's connection manager end to end in a Stands environment: each test sets a
 * Wi-Fi state, lets the network server play the captive portal and gateway, and reads results
 * through events. Start stores the valid SSID list in settings and rebinds IConnectionManager to
 * ObservedConnectionManager, so the WlanClient it creates can be read back. Watch queues every
 * connection event into an Events collection. Refresh and Login call a method and then block for
 * the next queued event. Events.Next checks names in the order events were raised, so each test
 * must take events in exactly that order, or the name check fails.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Ninject;
using Xunit;
using ZalbeLor.Connectivity;
using ZalbeLor.Connectivity.NativeWifi;
using ZalbeLor.Connectivity.Wispr;
using ZalbeLor.Properties;
using ZalbeLor.UpdateManagement;

namespace ZalbeLor.Tests
{
    public class ConnectionTests
    {
        private const string OperatorSsid = "ZalbeLor Free WiFi";

        /// <summary>
        /// The connection manager as the program's module makes it, with its WlanClient kept for
        /// the tests, every event recorded, and the SSID list as the update manager saves it.
        /// </summary>
        private static Events Start(Stands stands, out ObservedConnectionManager connectionManager,
                                    params string[] validSsids)
        {
            var ssids = new StringCollection();
            // An empty params array falls back to the operator SSID alone, so Start(stands, out
            // manager) stores a one-item list.
            ssids.AddRange(validSsids.Length > 0 ? validSsids : new[] {OperatorSsid});
            Settings.Default.ValidSSIDList = ssids;
            // With singleton scope, the Get below and any later resolution from this kernel return
            // the same observed instance.
            stands.Kernel.Rebind<IConnectionManager>().To<ObservedConnectionManager>().InSingletonScope();
            connectionManager = (ObservedConnectionManager) stands.Kernel.Get<IConnectionManager>();
            return Watch(connectionManager);
        }

        private static Events Watch(IConnectionManager connectionManager)
        {
            var events = new Events();
            // Handlers are attached only after the manager is constructed, so any event raised
            // during construction is not recorded.
            connectionManager.RefreshStatusCompleted += (sender, e) => events.Add("Refresh", e);
            connectionManager.LoginAttemptCompleted += (sender, e) => events.Add("LoginCompleted", e);
            connectionManager.LoginAttemptFailed += (sender, e) => events.Add("LoginFailed", e);
            connectionManager.LogoffAttemptCompleted += (sender, e) => events.Add("LogoffCompleted", e);
            connectionManager.LogoffAttemptFailed += (sender, e) => events.Add("LogoffFailed", e);
            return events;
        }

        private static ConnectionStatusRefreshCompletedEventArgs Refresh(IConnectionManager connectionManager, Events events)
        {
            // The result is the next queued event, which must be named Refresh; an earlier
            // unconsumed event of another name fails the name check.
            connectionManager.RefreshConnectionStatus("test");
            return events.Next<ConnectionStatusRefreshCompletedEventArgs>("Refresh");
        }

        private static ConnectOperationAttemptCompletedEventArgs Login(IConnectionManager connectionManager, Events events,
                                                                       string user, string password)
        {
            connectionManager.Login(user, password);
            // Only the completed event is awaited, and a LoginFailed event here fails the name
            // check. Tests that expect a failure therefore call Login directly and take the
            // failure event themselves.
            return events.Next<ConnectOperationAttemptCompletedEventArgs>("LoginCompleted");
        }

        [Fact]
        public void StatusBehindThePortalRequiresLogin()
        {
            using (var stands = new Stands())
            {
                ObservedConnectionManager connectionManager;
                Events events = Start(stands, out connectionManager);

                ConnectionStatusRefreshCompletedEventArgs status = Refresh(connectionManager, events);

                // The server answers the internet check with the portal redirect. For a network on
                // the SSID list, that is reported as requiring login, and the login URL found is
                // saved in settings for later Login calls.
                Assert.Equal(ConnectionStatus.WifiCloudRequiresLogin, status.ConnectionStatus);
                Assert.Equal(InternetStatus.Redirect, status.InternetStatus);
                Assert.True(status.IsChangedStatus);
                Assert.True(status.LoginLogoutActionAvailable);
                Assert.Equal(OperatorSsid, connectionManager.ConnectedSsid);
                // The MAC is read from the first non-loopback interface, or from the first
                // interface if all are loopback, so only the placeholder text is ruled out.
                Assert.NotEqual("MAC Unavailable", connectionManager.WiFiMacAddress);
                Assert.Equal("http://hospitality.portal-operator.example/login?venue=harbour-hotel&lang=en",
                             Settings.Default.LastIdentifiedLoginUrl);
            }
        }

        [Fact]
        public void LoginOpensTheLandingPageAndConnects()
        {
            using (var stands = new Stands())
            {
                ObservedConnectionManager connectionManager;
                Events events = Start(stands, out connectionManager);
                Refresh(connectionManager, events);

                // The login depends on the login URL found by the Refresh above; without it, Login
                // fails with NoLogInUrl, as LoginRepliesAndFailures shows.
                ConnectOperationAttemptCompletedEventArgs login = Login(connectionManager, events, "alice", "secret");

                Assert.Equal(ConnectionOperationResult.Succeeded, login.ConnectionResult);
                Assert.Equal(LoginStatus.LoggedIn, connectionManager.LoginState);
                // Opened polls the log for up to about ten seconds until something has been
                // written, then returns every line.
                Assert.Contains("browser stand-in opens: http://hospitality.portal-operator.example/landing?venue=harbour-hotel",
                                stands.Opened());
                ConnectionStatusRefreshCompletedEventArgs status = Refresh(connectionManager, events);
                Assert.Equal(ConnectionStatus.WifiCloud, status.ConnectionStatus);
                Assert.Equal(InternetStatus.Connected, status.InternetStatus);
                Assert.True(status.LoginLogoutActionAvailable);

                // After a restart the logoff URL that the login stored still offers a logoff.
                using (var restarted = new StandardKernel(new ZalbeLorModule()))
                {
                    // This kernel uses the module's own binding rather than the observed subclass,
                    // and the manager starts with no in-memory login state. Its own fresh Events
                    // queue must see Refresh as its first event.
                    var again = restarted.Get<IConnectionManager>();
                    Assert.True(Refresh(again, Watch(again)).LoginLogoutActionAvailable);
                }
            }
        }

        [Fact]
        public void LogoffBringsThePortalBack()
        {
            using (var stands = new Stands())
            {
                ObservedConnectionManager connectionManager;
                Events events = Start(stands, out connectionManager);
                Refresh(connectionManager, events);
                Login(connectionManager, events, "alice", "secret");

                // Logoff reports through LogoffCompleted, and the following Refresh sees the
                // portal redirect again.
                connectionManager.Logoff();

                events.Next<ConnectOperationAttemptCompletedEventArgs>("LogoffCompleted");
                Assert.Equal(LoginStatus.LoggedOut, connectionManager.LoginState);
                ConnectionStatusRefreshCompletedEventArgs status = Refresh(connectionManager, events);
                Assert.Equal(ConnectionStatus.WifiCloudRequiresLogin, status.ConnectionStatus);
                Assert.Equal(InternetStatus.Redirect, status.InternetStatus);
            }
        }

        [Fact]
        public void NewOperatorNetworksInRangeGetProfiles()
        {
            using (var stands = new Stands("connected=ZalbeLor Free WiFi\nvisible=ZalbeLor Free WiFi\nvisible=CoffeeShop\n"))
            {
                // With the SSID list saved, the new ConnectionManager asks about the visible
                // operator network; the user says yes.
                ObservedConnectionManager connectionManager = null;
                Events events = null;
                // The dialog watcher starts first so that it is already polling when the prompt
                // appears. The manager is built on a Background thread, so construction cannot
                // hold the test thread for more than 90 seconds.
                var answered = Stands.Answer("New network found");
                new Background("the ConnectionManager", () =>
                    events = Start(stands, out connectionManager, OperatorSsid, "ZalbeLor Hotel", "ZalbeLor Lounge")).Wait();
                answered.Wait();
                // Only the visible operator network gets a profile. The other two listed SSIDs are
                // not in range, and CoffeeShop is not on the list.
                Assert.Equal(new[] {OperatorSsid}, connectionManager.Profiles());

                // An operator network that already has a profile is not asked about again.
                Assert.Equal(ConnectionStatus.WifiCloudRequiresLogin, Refresh(connectionManager, events).ConnectionStatus);

                // Passing the whole saved list creates profiles whether or not the networks are
                // visible. Profiles sorts the names, so all three appear in name order.
                connectionManager.UpdateWiFiConnectionProfiles(
                    Settings.Default.ValidSSIDList.Cast<string>().Select(ssid => new CloudSsid {Ssid = ssid}));
                Assert.Equal(new[] {OperatorSsid, "ZalbeLor Hotel", "ZalbeLor Lounge"}, connectionManager.Profiles());
            }
        }

        [Fact]
        public void StatusWithoutTheOperator()
        {
            using (var stands = new Stands("connected=CoffeeShop\n"))
            {
                ObservedConnectionManager connectionManager;
                Events events = Start(stands, out connectionManager);
                ConnectionStatusRefreshCompletedEventArgs status = Refresh(connectionManager, events);
                // The redirect is still seen, but CoffeeShop is not on the SSID list, so the
                // network counts as non-operator and no login or logoff is offered.
                Assert.Equal(ConnectionStatus.WifiNonCloud, status.ConnectionStatus);
                Assert.Equal(InternetStatus.Redirect, status.InternetStatus);
                Assert.False(status.LoginLogoutActionAvailable);

                // A change of the Wi-Fi connection starts a check by itself.
                File.WriteAllText(stands.WifiStateFile, "connected=ZalbeLor Free WiFi\n");
                // No Refresh call is made here, so the event raised by the file change is taken
                // straight from the queue.
                Assert.Equal(ConnectionStatus.WifiCloudRequiresLogin,
                             events.Next<ConnectionStatusRefreshCompletedEventArgs>("Refresh").ConnectionStatus);

                // With the file gone, GetInterfaces returns no interfaces. The manager then
                // reports Wi-Fi as not managed by the system and shows the placeholder instead of
                // a MAC.
                File.Delete(stands.WifiStateFile);
                status = Refresh(connectionManager, events);
                Assert.Equal(ConnectionStatus.WindowsNotManagingWifi, status.ConnectionStatus);
                Assert.Equal("MAC Unavailable", connectionManager.WiFiMacAddress);

                File.WriteAllText(stands.WifiStateFile, "connected=ZalbeLor Free WiFi\n");
                // This replaces the server's portal page in the test's data copy with a page that
                // has no login reply the client can use. The manager then reports a problem with
                // the venue instead of a required login.
                File.WriteAllText(Path.Combine(stands.DataDir, "portal.html"), "<html><body>Log in</body></html>");
                Assert.Equal(ConnectionStatus.WifiCloudProblemWithVenue, Refresh(connectionManager, events).ConnectionStatus);

                // The proxy points at the server's port, so stopping the server refuses every
                // request, which gives no connection and a disconnected internet state.
                stands.StopServer();
                status = Refresh(connectionManager, events);
                Assert.Equal(ConnectionStatus.NoConnection, status.ConnectionStatus);
                Assert.Equal(InternetStatus.Disconnected, status.InternetStatus);
            }
        }

        [Fact]
        public void LoginRepliesAndFailures()
        {
            using (var stands = new Stands())
            {
                ObservedConnectionManager connectionManager;
                Events events = Start(stands, out connectionManager);

                // Before any Refresh, neither a login nor a logoff URL has been found, so both
                // attempts fail at once with the reason naming the missing URL.
                connectionManager.Login("alice", "secret");
                Assert.Equal(FailReason.NoLogInUrl, events.Next<ConnectOperationAttemptFailedEventArgs>("LoginFailed").Reason);
                connectionManager.Logoff();
                Assert.Equal(FailReason.NoLogOutUrl, events.Next<ConnectOperationAttemptFailedEventArgs>("LogoffFailed").Reason);

                Refresh(connectionManager, events);
                // A wrong password gets the INVALID_ACCOUNT reply, which maps to InvalidAccount.
                // It arrives as a completed event, not a failure, and the state stays logged out.
                ConnectOperationAttemptCompletedEventArgs login = Login(connectionManager, events, "alice", "wrong");
                Assert.Equal(ConnectionOperationResult.InvalidAccount, login.ConnectionResult);
                Assert.Equal("INVALID_ACCOUNT", login.ResponseMessage);
                Assert.Equal(LoginStatus.LoggedOut, connectionManager.LoginState);

                // After a restart the gateway still knows the client: ALREADY_LOGGED_IN counts as
                // success.
                Login(connectionManager, events, "alice", "secret");
                // The login variable is reassigned inside the block, so the assertions below check
                // the restarted manager's reply, not the first one.
                using (var restarted = new StandardKernel(new ZalbeLorModule()))
                {
                    var again = restarted.Get<IConnectionManager>();
                    login = Login(again, Watch(again), "alice", "secret");
                }
                Assert.Equal(ConnectionOperationResult.Succeeded, login.ConnectionResult);
                Assert.Equal("ALREADY_LOGGED_IN", login.ResponseMessage);

                // With the server stopped, the login fails with NetworkError, and the saved login
                // URL is cleared as well.
                stands.StopServer();
                connectionManager.Login("alice", "secret");
                Assert.Equal(FailReason.NetworkError, events.Next<ConnectOperationAttemptFailedEventArgs>("LoginFailed").Reason);
                Assert.Null(Settings.Default.LastIdentifiedLoginUrl);
            }
        }

        [Fact]
        public void GatewayRepliesThatConnectionManagerCannotTakeFromTheWisprClient()
        {
            using (var stands = new Stands())
            {
                // NO_AVAILABLE_PRODUCT makes ConnectionManager shell-open the product page, which
                // this host cannot do, so the reply is read from the WISPr client alone.
                var wisprClient = stands.Kernel.Get<IWisprClient>();
                // These events come straight from IWisprClient, so the test sees raw gateway
                // replies without the connection manager's mapping.
                var events = new Events();
                wisprClient.LoginCompleted += (sender, e) => events.Add("LoginCompleted", e);
                wisprClient.LoginFailed += (sender, e) => events.Add("LoginFailed", e);
                // Setting the login URL by hand takes the place of the Refresh that would normally
                // find it.
                Settings.Default.LastIdentifiedLoginUrl = "http://hospitality.portal-operator.example/login?venue=harbour-hotel";

                wisprClient.Login("bob", "hunter2");
                Assert.Equal("NO_AVAILABLE_PRODUCT", events.Next<WisprCompletedEventArgs>("LoginCompleted").ReplyMessage);

                // The reply from this URL is not one the WISPr client can read, so LoginFailed
                // carries InvalidResponse instead of a reply message.
                Settings.Default.LastIdentifiedLoginUrl = "http://hospitality.portal-operator.example/landing";
                wisprClient.Login("alice", "secret");
                Assert.Equal(WisprClientError.InvalidResponse, events.Next<WisprClientError>("LoginFailed"));

                // With no handler for its outcome, a logoff with no logoff URL fails quietly.
                wisprClient.Logoff();
            }
        }
    }

    /// <summary>
    /// ConnectionManager with the WlanClient it creates kept, so that the profiles it saves can be
    /// read back.
    /// </summary>
    public class ObservedConnectionManager : ConnectionManager
    {
        /// <summary>
        /// Set inside CreateNewWlanClient, and null until the base class first calls that method.
        /// </summary>
        private WlanClient _wlanClient;

        public ObservedConnectionManager(IWisprClient wisprClient) : base(wisprClient)
        {
        }

        public string[] Profiles()
        {
            // Reads the first interface, so it needs the Wi-Fi state file to exist; otherwise
            // GetInterfaces returns no interfaces. Names are sorted so that comparisons do not
            // depend on the order of the dictionary.
            return _wlanClient.GetInterfaces()[0].GetProfiles().Select(profile => profile.profileName).OrderBy(name => name).ToArray();
        }

        protected override WlanClient CreateNewWlanClient()
        {
            // Keeps the client the base class creates and returns it unchanged, so the manager
            // behaves as before. If the method is called again, the latest client is the one kept.
            return _wlanClient = base.CreateNewWlanClient();
        }
    }
}
