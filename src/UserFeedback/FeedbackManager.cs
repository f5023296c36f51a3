/*
 * Turns a FeedbackProperties into an e-mail to the operator's feedback address and sends it in one
 * of two ways: directly over SMTP, or by passing a mailto URL to the mail client registered on the
 * system. Both ways use the same subject, built from the feedback type, and the same body: the
 * user's message, followed by the venue's details when one is attached.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Text;
using NLog;
using ZalbeLor.Connectivity;
using ZalbeLor.ProgramResources;
using ZalbeLor.VenueManagement.GoogleMaps;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.UserFeedback
{
    /// <summary>
    /// Sends the user's feedback to the operator by e-mail, by SMTP as the program's config file
    /// sets it (system.net/mailSettings), or through the user's own mail client.
    /// </summary>
    class FeedbackManager : IFeedbackManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void sendEmailWithLocalClient(FeedbackProperties details)
        {
            // Subject and body are percent-encoded, so spaces, line breaks, & or ? in the message
            // cannot end the query early; for example, a body of "a&b" becomes "a%26b".
            string mailtoUrl = "mailto:" + CloudDefinitions.FeedbackDestinationAddress +
                               "?subject=" + Uri.EscapeDataString(Subject(details)) +
                               "&body=" + Uri.EscapeDataString(Body(details));
            Logger.Debug("Opening the mail client with " + mailtoUrl);
            // Mono cannot shell-open a URL, so the registered mail client is started with it.
            Process.Start(ConnectionManager.GetRegisteredProgram(@"mailto\shell\open\command"), "\"" + mailtoUrl + "\"");
        }

        public void sendEmailWithSmtp(FeedbackProperties details)
        {
            // The parameterless SmtpClient takes its host and port, and a sender when the message
            // has none, from the config file. Send blocks until the server accepts the message or
            // throws, and both objects are disposed afterwards.
            using (var smtpClient = new SmtpClient())
            using (var message = new MailMessage())
            {
                message.To.Add(CloudDefinitions.FeedbackDestinationAddress);
                message.Subject = Subject(details);
                message.Body = Body(details);
                smtpClient.Send(message);
            }
            Logger.Info("Feedback sent by SMTP");
        }

        private static string Subject(FeedbackProperties details)
        {
            return "ZalbeLor feedback: " + details.FeedbackType;
        }

        private static string Body(FeedbackProperties details)
        {
            var body = new StringBuilder(details.Message);
            VenueDataTableRow venue = details.VenueDetails;
            if (venue != null)
            {
                body.AppendLine().AppendLine();
                body.AppendLine("Venue: " + venue.Name);
                body.AppendLine("Type: " + venue.VenueType);
                body.AppendLine("Address: " + venue.Address);
                body.AppendLine("Location: " + new GeoCoordinate(venue.Latitude, venue.Longitude));
            }
            return body.ToString();
        }
    }
}
