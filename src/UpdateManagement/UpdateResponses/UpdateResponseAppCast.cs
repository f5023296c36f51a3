/*
 * Reads an appcast feed, keeps the newest version it lists together with that version's download
 * URL, and lets the user act on it through a message box. The constructor scans every item
 * enclosure and compares the versions as System.Version values. displayResponseDialog then
 * compares the result with the running assembly's version and stores a decline in the user
 * settings with the current time.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using NLog;
using ZalbeLor.Connectivity;
using ZalbeLor.Properties;

namespace ZalbeLor.UpdateManagement.UpdateResponses
{
    /// <summary>
    /// The program's appcast: an RSS feed whose item enclosures carry each version's download url
    /// and sparkle:version.
    /// </summary>
    class UpdateResponseAppCast : IUpdateResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// XName lookups need the namespace attached, so the version attribute is looked up as
        /// Sparkle + "version".
        /// </summary>
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly ResourceManager _languageStrings;
        private readonly Version _newestVersion;
        private readonly string _downloadUrl;

        public UpdateResponseAppCast(string appcast)
        {
            _languageStrings = new ResourceManager("ZalbeLor.ProgramResources.Languages.LanguageResources",
                                                   Assembly.GetExecutingAssembly());
            try
            {
                foreach (XElement enclosure in XDocument.Parse(appcast).Descendants("item").Elements("enclosure"))
                {
                    var version = new Version((string) enclosure.Attribute(Sparkle + "version"));
                    // Versions compare field by field, so 1.10.0 beats 1.9.3 even though it sorts
                    // lower as text. On a tie the first enclosure's url is kept, because only a
                    // strictly greater version replaces it.
                    if (_newestVersion == null || version > _newestVersion)
                    {
                        _newestVersion = version;
                        _downloadUrl = (string) enclosure.Attribute("url");
                    }
                }
            }
            catch (XmlException ex)
            {
                // XML that cannot be parsed is logged and swallowed: _newestVersion stays null, so
                // displayResponseDialog reports no update.
                Logger.Warn(ex, "Could not read the appcast");
            }
        }

        /// <summary>
        /// Offers a newer version for download. Returns true when the user declines it, so that
        /// further notifications are silenced.
        /// </summary>
        public bool displayResponseDialog(bool showEvenIfNoUpdate)
        {
            Version runningVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // An equal version counts as no update, so only a strictly newer entry is offered.
            if (_newestVersion == null || _newestVersion <= runningVersion)
            {
                Logger.Debug("No update: running " + runningVersion + ", newest " + _newestVersion);
                // With showEvenIfNoUpdate false, nothing is shown and the method returns false.
                if (showEvenIfNoUpdate)
                {
                    MessageBox.Show(_languageStrings.GetString("UpdateManager_NoUpdates"),
                                    _languageStrings.GetString("UpdateManager_NoUpdatesTitle"));
                }
                return false;
            }

            Logger.Info("Update available: " + _newestVersion + " at " + _downloadUrl);
            DialogResult result = MessageBox.Show(
                String.Format(_languageStrings.GetString("UpdateManager_UpdateAvailable"), _newestVersion),
                _languageStrings.GetString("UpdateManager_UpdateAvailableTitle"), MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // Mono cannot shell-open a URL, so the default browser is started with it.
                Process.Start(ConnectionManager.GetDefaultBrowser(), "\"" + _downloadUrl + "\"");
                // Accepting opens the download and returns false, so it is not recorded as a
                // decline.
                return false;
            }
            // Saved at once so the decline time survives a restart; the setting reads 0001-01-01
            // until the first decline.
            Settings.Default.LastAppUpdateDecline = DateTime.Now;
            Settings.Default.Save();
            return true;
        }
    }
}
