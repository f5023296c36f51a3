/*
 * Checks both feedback paths of the feedback manager resolved from a Stands kernel. The first
 * sends mail over SMTP to a local debugging SMTP server started as a Python process. The second
 * hands a mailto URL to the mail-client opener, whose request is read back from the Stands log.
 * VenueFeedback creates the typed venue row through a one-row table, and the SMTP test reads the
 * server's printed output to find the message's headers and body.
 */
using System;
using System.Diagnostics;
using System.Text;
using Ninject;
using Xunit;
using ZalbeLor.UserFeedback;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.Tests
{
    public class FeedbackTests
    {
        private static FeedbackProperties VenueFeedback()
        {
            var venues = new VenueDataTableDataTable();
            VenueDataTableRow venue = venues.NewVenueDataTableRow();
            venue.Name = "Harbour Hotel";
            venue.VenueType = "hospitality_hotel";
            venue.Address = "1 Quay Street, Portsmouth";
            venue.Latitude = 50.7989;
            venue.Longitude = -1.1063;
            venues.AddVenueDataTableRow(venue);
            return new FeedbackProperties {FeedbackType = FeedbackType.VenueDetails, VenueDetails = venue, Message = "The map pin is off"};
        }

        [Fact]
        public void FeedbackBySmtpCarriesTheMessageAndTheVenue()
        {
            // The SMTP server, where the tests' config file points.
            using (var stands = new Stands())
            using (Process smtpServer = Process.Start(new ProcessStartInfo(
                "/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:2526 -c aiosmtpd.handlers.Debugging")
                                                          {UseShellExecute = false, RedirectStandardOutput = true}))
            {
                try
                {
                    // The server needs time to bind its port, and sending before it listens would
                    // fail, so the test polls the port first.
                    Stands.WaitForPort(2526);
                    stands.Kernel.Get<IFeedbackManager>().sendEmailWithSmtp(VenueFeedback());

                    var message = new StringBuilder();
                    // Reading runs on its own thread, so a server that never prints the end marker
                    // fails the test after 90 seconds instead of hanging it. Lines are collected
                    // until a line containing END MESSAGE or the end of output.
                    new Background("the message at the SMTP server", () =>
                    {
                        string line;
                        while ((line = smtpServer.StandardOutput.ReadLine()) != null && !line.Contains("END MESSAGE"))
                        {
                            message.AppendLine(line);
                        }
                    }).Wait();
                    Assert.Contains("To: feedback@portal-operator.example", message.ToString());
                    Assert.Contains("Subject: ZalbeLor feedback: VenueDetails", message.ToString());
                    Assert.Contains("The map pin is off", message.ToString());
                    Assert.Contains("Venue: Harbour Hotel", message.ToString());
                    Assert.Contains("Address: 1 Quay Street, Portsmouth", message.ToString());
                    // The location is latitude and longitude joined by a comma, so 50.7989 and
                    // -1.1063 give "50.7989,-1.1063".
                    Assert.Contains("Location: 50.7989,-1.1063", message.ToString());
                }
                finally
                {
                    // Killing the server in finally stops it even when an assertion fails;
                    // otherwise the process would keep holding the port.
                    smtpServer.Kill();
                }
            }
        }

        [Fact]
        public void FeedbackThroughTheMailClientIsAMailtoUrl()
        {
            using (var stands = new Stands())
            {
                stands.Kernel.Get<IFeedbackManager>().sendEmailWithLocalClient(
                    new FeedbackProperties {FeedbackType = FeedbackType.Application, Message = "Thanks & more"});

                // Subject and body are percent-encoded: spaces become %20, the colon %3A and the
                // ampersand %26. The "&" in the body therefore cannot start a new query parameter.
                Assert.Equal(new[]
                                 {
                                     "mail client stand-in opens: mailto:feedback@portal-operator.example" +
                                     "?subject=ZalbeLor%20feedback%3A%20Application&body=Thanks%20%26%20more"
                                 }, stands.Opened());
            }
        }
    }
}
