/*
 * Builds the dependency container and wires console output to the events of the connection, SSID
 * and venue managers. It then starts a status refresh and an update check and reads commands from
 * standard input until exit or end of input. Most commands only start work; results arrive later
 * through the event handlers, which print them and, after a login or logoff, ask for a fresh
 * status. The singleton bindings make each manager fetched here the same instance that any other
 * class resolved from this kernel receives.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ninject;
using Ninject.Modules;
using ZalbeLor.Connectivity;
using ZalbeLor.Connectivity.Wispr;
using ZalbeLor.Properties;
using ZalbeLor.UpdateManagement;
using ZalbeLor.UserFeedback;
using ZalbeLor.VenueManagement;
using ZalbeLor.VenueManagement.GoogleMaps;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor
{
    /// <summary>
    /// Binds each of the program's interfaces to the class that serves it.
    /// </summary>
    public class ZalbeLorModule : NinjectModule
    {
        public override void Load()
        {
            // Transient binding: every resolution builds a new FCWebclient, because a WebClient
            // runs only one request at a time.
            Bind<IFCWebclient>().To<FCWebclient>();
            // Each binding below is created once per kernel and shared by everything that asks for
            // it, so state such as the connection manager's lives in a single object.
            Bind<IWisprClient>().To<WisprClient>().InSingletonScope();
            Bind<IConnectionManager>().To<ConnectionManager>().InSingletonScope();
            Bind<ISSIDClient>().To<CloudSsidClient>().InSingletonScope();
            Bind<IUpdateManager>().To<UpdateManager>().InSingletonScope();
            Bind<IHotspotClient>().To<HotspotClient>().InSingletonScope();
            Bind<IVenueManager>().To<VenueManager>().InSingletonScope();
            Bind<IFeedbackManager>().To<FeedbackManager>().InSingletonScope();
        }
    }

    /// <summary>
    /// Starts the managers and reads the user's commands from standard input.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Printed at start and for any line that matches no command or has too few words.
        /// </summary>
        private const string Commands =
            "Commands: status | login USER PASSWORD | logoff | update | profiles | venues | saved-venues | " +
            "feedback smtp|mail [VENUE NAME:] MESSAGE | exit";

        [STAThread]
        static void Main()
        {
            // The main thread reads commands and runs no message loop: a dialog shown on it must not
            // make it the thread that asynchronous downloads complete on.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (IKernel kernel = new StandardKernel(new ZalbeLorModule()))
            {
                var connectionManager = kernel.Get<IConnectionManager>();
                // ConnectionManager raises its events without a null check: every one is handled
                // before the first refresh.
                connectionManager.RefreshStatusCompleted += (sender, e) =>
                    Console.WriteLine("Status: {0}, internet {1}, changed {2}, login/logout possible {3}, SSID {4}, MAC {5}",
                                      e.ConnectionStatus, e.InternetStatus, e.IsChangedStatus,
                                      e.LoginLogoutActionAvailable, connectionManager.ConnectedSsid,
                                      connectionManager.WiFiMacAddress);
                connectionManager.LoginAttemptCompleted += (sender, e) =>
                {
                    Console.WriteLine("Login: {0} {1}", e.ConnectionResult, e.ResponseMessage);
                    // Every login result, whatever it is, is followed by a status refresh, and the
                    // RefreshStatusCompleted handler prints that refresh.
                    connectionManager.RefreshConnectionStatus("Program:LoginAttemptCompleted");
                };
                connectionManager.LoginAttemptFailed += (sender, e) => Console.WriteLine("Login failed: " + e.Reason);
                connectionManager.LogoffAttemptCompleted += (sender, e) =>
                {
                    Console.WriteLine("Logoff: completed");
                    connectionManager.RefreshConnectionStatus("Program:LogoffAttemptCompleted");
                };
                connectionManager.LogoffAttemptFailed += (sender, e) => Console.WriteLine("Logoff failed: " + e.Reason);

                var updateManager = kernel.Get<IUpdateManager>();
                var ssidClient = kernel.Get<ISSIDClient>();
                ssidClient.Completed += (sender, ssids) =>
                    Console.WriteLine("SSID list: " + String.Join(", ", ssids.Select(ssid => ssid.Ssid)));
                ssidClient.Failed += (sender, reason) => Console.WriteLine("SSID list update failed: " + reason);

                var venueManager = kernel.Get<IVenueManager>();
                venueManager.ApiVenueUpdateCompleted += (sender, venues) => PrintVenues(venues);
                venueManager.ApiVenueUpdateFailed += (sender, reason) => Console.WriteLine("Venue update failed: " + reason);
                var feedbackManager = kernel.Get<IFeedbackManager>();

                connectionManager.RefreshConnectionStatus("Program");
                updateManager.CheckForUpdateAsBackgroundProcess(false);

                Console.WriteLine(Commands);
                string line;
                // Stops on an exit line, surrounding spaces ignored, or when ReadLine returns null
                // at end of input.
                while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
                {
                    // Splits into at most three pieces, so everything after the second word stays
                    // together: "login user1 pass word" gives login, user1 and "pass word". Empty
                    // entries are dropped, so runs of spaces do not count as words.
                    string[] words = line.Trim().Split(new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries);
                    // A blank line gives no words and an empty command, which falls through to the
                    // usage text.
                    string command = words.Length > 0 ? words[0] : "";
                    if (command == "status")
                    {
                        connectionManager.RefreshConnectionStatus("Program:status");
                    }
                    else if (command == "login" && words.Length == 3)
                    {
                        // Reached only with exactly three words, so a login line without its
                        // password prints the usage text; the password is the rest of the line,
                        // spaces included.
                        connectionManager.Login(words[1], words[2]);
                    }
                    else if (command == "logoff")
                    {
                        connectionManager.Logoff();
                    }
                    else if (command == "update")
                    {
                        updateManager.CheckForUpdateAsBackgroundProcess(true);
                    }
                    else if (command == "profiles")
                    {
                        ((ConnectionManager) connectionManager).UpdateWiFiConnectionProfiles(
                            Settings.Default.ValidSSIDList.Cast<string>().Select(ssid => new CloudSsid {Ssid = ssid}));
                        // The profiles are built from the SSIDs saved in the user settings, each
                        // wrapped as a CloudSsid.
                        Console.WriteLine("Profiles updated");
                    }
                    else if (command == "venues")
                    {
                        // Only starts the download; the ApiVenueUpdateCompleted handler prints the
                        // venues when they arrive.
                        venueManager.StartAsyncVenueUpdate();
                    }
                    else if (command == "saved-venues")
                    {
                        PrintVenues(venueManager.FetchVenuesFromLocalDataFile());
                    }
                    else if (command == "feedback" && words.Length == 3 && (words[1] == "smtp" || words[1] == "mail"))
                    {
                        SendFeedback(feedbackManager, venueManager, words[1], words[2]);
                    }
                    else
                    {
                        Console.WriteLine(Commands);
                    }
                }
            }
        }

        /// <summary>
        /// Text of the form "VENUE NAME: message" becomes venue feedback when the part before the
        /// first colon, trimmed, names a saved venue. Otherwise the whole text, colon included, is
        /// sent as application feedback. For example, "Harbour Cafe: slow" with a saved venue
        /// "Harbour Cafe" sends the message "slow" tagged VenueDetails.
        /// </summary>
        private static void SendFeedback(IFeedbackManager feedbackManager, IVenueManager venueManager, string via, string text)
        {
            var feedback = new FeedbackProperties {FeedbackType = FeedbackType.Application, Message = text};
            int colon = text.IndexOf(':');
            // A colon at position 0 leaves no venue name, so that text is treated like text
            // without a colon.
            if (colon > 0)
            {
                string venueName = text.Substring(0, colon).Trim();
                // The comparison is exact and case-sensitive, and the first matching row is used.
                VenueDataTableRow venue = venueManager.FetchVenuesFromLocalDataFile().Rows.Cast<VenueDataTableRow>()
                                                      .FirstOrDefault(row => row.Name == venueName);
                if (venue != null)
                {
                    feedback.FeedbackType = FeedbackType.VenueDetails;
                    feedback.VenueDetails = venue;
                    feedback.Message = text.Substring(colon + 1).Trim();
                }
            }
            // Any exception from sending, such as an SMTP failure, is printed instead of ending
            // the command loop.
            try
            {
                if (via == "smtp")
                {
                    feedbackManager.sendEmailWithSmtp(feedback);
                }
                else
                {
                    feedbackManager.sendEmailWithLocalClient(feedback);
                }
                Console.WriteLine("Feedback sent: " + feedback.FeedbackType);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Feedback failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Each venue gets a static map URL centred on it, with one red marker, at zoom 15 and 400
        /// by 300 pixels. GeoCoordinate writes the position in invariant culture, so a decimal
        /// comma never gets into the URL.
        /// </summary>
        private static void PrintVenues(VenueDataTableDataTable venues)
        {
            Console.WriteLine(venues.Rows.Count + " venues");
            foreach (VenueDataTableRow venue in venues.Rows)
            {
                var location = new GeoCoordinate(venue.Latitude, venue.Longitude);
                var map = new GoogleStaticMapConfig {MapCenterLocation = location, ZoomLevel = 15, WidthPixels = 400, HeightPixels = 300};
                map.Markers.Add(new GoogleMapMarkerConfig {Colour = GoogleMapMarkerConfig.GoogleMapMarkerColour.Red, Location = location});
                Console.WriteLine("{0} ({1}), {2}, map {3}", venue.Name, venue.VenueType, venue.Address,
                                  VenueManagement.Utils.ConstructGoogleStaticMapUrl(map));
            }
        }
    }
}
