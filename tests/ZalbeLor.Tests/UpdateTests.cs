/*
 * Tests the update manager end to end, resolving it from the Stands kernel with the ISSIDClient's
 * outcomes recorded into an Events log. Each call to CheckForUpdateAsBackgroundProcess fetches the
 * SSID list and checks for an update. The flag passed to it decides whether an "Update available"
 * or "No update" answer is awaited through Stands.Answer. The tests change the data files in
 * DataDir, or stop the server, to steer each outcome, and then assert on the saved Settings and
 * the opened links.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ninject;
using Xunit;
using ZalbeLor.Connectivity;
using ZalbeLor.Properties;
using ZalbeLor.UpdateManagement;

namespace ZalbeLor.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The update manager as the program's module makes it, with the SSID client's outcome
        /// recorded after the update manager has handled it.
        /// </summary>
        private static IUpdateManager Start(Stands stands, Events events)
        {
            var updateManager = stands.Kernel.Get<IUpdateManager>();
            var ssidClient = stands.Kernel.Get<ISSIDClient>();
            ssidClient.Completed += (sender, ssids) => events.Add("SsidsCompleted", ssids);
            ssidClient.Failed += (sender, reason) => events.Add("SsidsFailed", reason);
            return updateManager;
        }

        [Fact]
        public void SsidListIsSaved()
        {
            using (var stands = new Stands())
            {
                var events = new Events();
                IUpdateManager updateManager = Start(stands, events);
                // With appcast.xml gone, the SSID fetch still completes, so saving the list
                // depends only on ssids.json.
                File.Delete(Path.Combine(stands.DataDir, "appcast.xml"));

                updateManager.CheckForUpdateAsBackgroundProcess(true);

                events.Next<object>("SsidsCompleted");
                // The three names are read back from the persisted setting rather than from the
                // event payload, so this proves the list was stored and not just delivered.
                Assert.Equal(new[] {"ZalbeLor Free WiFi", "ZalbeLor Hotel", "ZalbeLor Lounge"},
                             Settings.Default.ValidSSIDList.Cast<string>());
            }
        }

        [Fact]
        public void UpdateIsOfferedAndOpenedInTheBrowser()
        {
            using (var stands = new Stands())
            {
                IUpdateManager updateManager = Start(stands, new Events());

                // No keys are given here, and the assertions below show that this answer opens the
                // download link and leaves no decline recorded.
                var answered = Stands.Answer("Update available");
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                answered.Wait();

                Assert.Contains("browser stand-in opens: http://www.portal-operator.example/download/ZalbeLor-2.0.0.msi",
                                stands.Opened());
                Assert.Equal(DateTime.MinValue, Settings.Default.LastAppUpdateDecline);

                // Declined, the update is recorded as declined.
                answered = Stands.Answer("Update available", "Tab Return");
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                answered.Wait();
                // The decline is recorded after the dialog returns, so this polls up to 50 times
                // at 100 ms, about five seconds, before asserting.
                for (int i = 0; i < 50 && Settings.Default.LastAppUpdateDecline == DateTime.MinValue; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(DateTime.Now - Settings.Default.LastAppUpdateDecline < TimeSpan.FromMinutes(1));

                // Forced, the check is made even so soon after the decline.
                answered = Stands.Answer("Update available", "Tab Return");
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                answered.Wait();
            }
        }

        [Fact]
        public void NoUpdateIsSaidWhenTheUserAsks()
        {
            using (var stands = new Stands())
            {
                string appcast = Path.Combine(stands.DataDir, "appcast.xml");
                File.WriteAllText(appcast, File.ReadAllText(appcast).Replace("2.0.0.0", "0.9.0.0").Replace("1.5.0.0", "0.8.0.0"));
                IUpdateManager updateManager = Start(stands, new Events());

                var answered = Stands.Answer("No update");
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                answered.Wait();

                // Unlike the accepted offer, where Opened() lists the download URL, nothing is
                // written to StandInLog here.
                Assert.False(File.Exists(stands.StandInLog));
            }
        }

        [Fact]
        public void FailedChecksKeepWhatWasThere()
        {
            using (var stands = new Stands())
            {
                // Each check's outcome is awaited before the next check: one still running would
                // refuse the next, or reset the notification state after it.
                var updateClient = new FCWebclient();
                var checks = new Events();
                updateClient.DownloadStringCompleted += (sender, e) => checks.Add("UpdateChecked", e);
                // The binding must come before Start resolves IUpdateManager at the next step, or
                // the manager would get a client whose DownloadStringCompleted the test never
                // hears.
                stands.Kernel.Bind<IFCWebclient>().ToConstant(updateClient).WhenInjectedInto<UpdateManager>();
                var events = new Events();
                IUpdateManager updateManager = Start(stands, events);
                // An empty JSON array counts as a failure, "No SSIDs Found", and leaves
                // ValidSSIDList empty.
                File.WriteAllText(Path.Combine(stands.DataDir, "ssids.json"), "[]");
                File.Delete(Path.Combine(stands.DataDir, "appcast.xml"));

                // A check the user did not ask for fails with no dialog, which would hold up its
                // end.
                updateManager.CheckForUpdateAsBackgroundProcess(false);

                Assert.Equal("No SSIDs Found", events.Next<string>("SsidsFailed"));
                Assert.Empty(Settings.Default.ValidSSIDList);
                checks.Next<object>("UpdateChecked");

                // A JSON null is treated the same as an empty array.
                File.WriteAllText(Path.Combine(stands.DataDir, "ssids.json"), "null");
                updateManager.CheckForUpdateAsBackgroundProcess(false);
                Assert.Equal("No SSIDs Found", events.Next<string>("SsidsFailed"));
                checks.Next<object>("UpdateChecked");

                // A check the user asked for says that no update could be had.
                var answered = Stands.Answer("No update");
                // A non-JSON body, such as a login page, fails with a distinct reason, "Error
                // parsing SSIDs".
                File.WriteAllText(Path.Combine(stands.DataDir, "ssids.json"), "<html>Log in</html>");
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                Assert.Equal("Error parsing SSIDs", events.Next<string>("SsidsFailed"));
                answered.Wait();
                checks.Next<object>("UpdateChecked");

                // With the server gone the SSID list cannot be fetched.
                answered = Stands.Answer("No update");
                // After StopServer the fetch fails as "Network error". No UpdateChecked wait
                // follows, since this is the last check.
                stands.StopServer();
                updateManager.CheckForUpdateAsBackgroundProcess(true);
                Assert.Equal("Network error", events.Next<string>("SsidsFailed"));
                answered.Wait();
            }
        }
    }
}
