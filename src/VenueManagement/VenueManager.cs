/*
 * Keeps a list of venues in an XML file under the user's application-data folder. Reading returns
 * whatever that file holds. An update asks the injected hotspot client for venues and finishes
 * when the client raises its completed or failed event: on completion the file is rewritten and
 * the new table goes out through ApiVenueUpdateCompleted, and on failure the reason goes out
 * through ApiVenueUpdateFailed. StartAsyncVenueUpdate therefore returns nothing, and its result
 * arrives only through these two events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using Ninject;
using NLog;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// Keeps the operator's venues in a local data file, updated from the web based API.
    /// </summary>
    class VenueManager : IVenueManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static readonly string LocalDataFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalbeLor", "Venues.xml");

        private readonly IHotspotClient _hotspotClient;

        [Inject]
        public VenueManager(IHotspotClient hotspotClient)
        {
            _hotspotClient = hotspotClient;
            // The constructor subscribes here, so every update the client completes is handled by
            // this object. The handlers run on whichever thread the client raises its events from.
            _hotspotClient.HotSpotUpdateCompleted += HotspotClient_HotSpotUpdateCompleted;
            _hotspotClient.HotSpotUpdateFailed += HotspotClient_HotSpotUpdateFailed;
        }

        public event VenueManagerApiVenueUpdateCompletedEventHandler ApiVenueUpdateCompleted;
        public event VenueManagerApiVenueUpdateFailedEventHandler ApiVenueUpdateFailed;

        /// <summary>
        /// If no file exists yet, this returns an empty typed table instead of failing, so callers
        /// see zero rows until the first successful update.
        /// </summary>
        public VenueDataTableDataTable FetchVenuesFromLocalDataFile()
        {
            var venues = new VenueDataTableDataTable();
            if (File.Exists(LocalDataFile))
            {
                venues.ReadXml(LocalDataFile);
            }
            return venues;
        }

        public void StartAsyncVenueUpdate()
        {
            _hotspotClient.GetHotspotsFromCloudApi();
        }

        /// <summary>
        /// A fresh table is built from the API list alone and nothing from the earlier file is
        /// merged, so a venue missing from the latest reply disappears from the file.
        /// </summary>
        void HotspotClient_HotSpotUpdateCompleted(object sender, List<CloudHotSpot> cloudHotSpots)
        {
            var venues = new VenueDataTableDataTable();
            foreach (CloudHotSpot hotSpot in cloudHotSpots)
            {
                VenueDataTableRow row = venues.NewVenueDataTableRow();
                row.Name = hotSpot.Name;
                row.VenueType = hotSpot.VenueType;
                row.Address = AddressText(hotSpot.Address);
                row.Latitude = hotSpot.Latitude;
                row.Longitude = hotSpot.Longitude;
                venues.AddVenueDataTableRow(row);
            }
            // The folder may not exist on first run; CreateDirectory does nothing when it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(LocalDataFile));
            // WriteSchema stores the table's column definitions in the file along with the rows.
            venues.WriteXml(LocalDataFile, XmlWriteMode.WriteSchema);
            Logger.Debug(venues.Rows.Count + " venues saved to " + LocalDataFile);
            ApiVenueUpdateCompleted(this, venues);
        }

        void HotspotClient_HotSpotUpdateFailed(object sender, string reason)
        {
            Logger.Debug("Venue update failed: " + reason);
            ApiVenueUpdateFailed(this, reason);
        }

        /// <summary>
        /// Joins the non-empty address parts with a comma and a space, skipping null or empty ones.
        /// For example, AddressLine1 "1 Quay Street" and City "Portsmouth", with every other part
        /// empty, give "1 Quay Street, Portsmouth". A null address gives an empty string.
        /// </summary>
        private static string AddressText(CloudHotSpotAddress address)
        {
            if (address == null)
            {
                return "";
            }
            var parts = new[]
                            {
                                address.AddressLine1, address.AddressLine2, address.AddressLine3, address.City,
                                address.County, address.PostalCode, address.Country
                            };
            return String.Join(", ", parts.Where(part => !String.IsNullOrEmpty(part)));
        }
    }
}
