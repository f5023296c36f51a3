/*
 * Tests the venue manager's download of venue data and its local data file, and the static map URL
 * builder. Venue outcomes come through the ApiVenueUpdateCompleted and ApiVenueUpdateFailed
 * events, which Watch records into an Events log. The tests then read the local file back through
 * FetchVenuesFromLocalDataFile.
 */
using System.IO;
using System.Linq;
using Ninject;
using Xunit;
using ZalbeLor.VenueManagement;
using ZalbeLor.VenueManagement.GoogleMaps;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.Tests
{
    public class VenueTests
    {
        /// <summary>
        /// Both events are recorded by name, so each test reads back only the outcome it expects,
        /// "Completed" or "Failed".
        /// </summary>
        private static Events Watch(IVenueManager venueManager)
        {
            var events = new Events();
            venueManager.ApiVenueUpdateCompleted += (sender, venues) => events.Add("Completed", venues);
            venueManager.ApiVenueUpdateFailed += (sender, reason) => events.Add("Failed", reason);
            return events;
        }

        [Fact]
        public void VenuesAreUpdatedAndKeptInTheLocalDataFile()
        {
            using (var stands = new Stands())
            {
                var venueManager = stands.Kernel.Get<IVenueManager>();
                Events events = Watch(venueManager);

                venueManager.StartAsyncVenueUpdate();

                var venues = events.Next<VenueDataTableDataTable>("Completed");
                Assert.Equal(new[] {"Harbour Hotel", "Central Station"}, venues.Rows.Cast<VenueDataTableRow>().Select(row => row.Name));
                var hotel = (VenueDataTableRow) venues.Rows[0];
                Assert.Equal("hospitality_hotel", hotel.VenueType);
                Assert.Equal("1 Quay Street, Portsmouth, PO1 2AB, United Kingdom", hotel.Address);
                // The coordinates are compared as exact doubles, so they must survive parsing with
                // no rounding.
                Assert.Equal(50.7989, hotel.Latitude);
                Assert.Equal(-1.1063, hotel.Longitude);

                VenueDataTableDataTable saved = venueManager.FetchVenuesFromLocalDataFile();
                // Comparing every row's ItemArray in order checks that the saved file round-trips
                // all columns, not just the names.
                Assert.Equal(venues.Rows.Cast<VenueDataTableRow>().Select(row => row.ItemArray),
                             saved.Rows.Cast<VenueDataTableRow>().Select(row => row.ItemArray));
            }
        }

        [Fact]
        public void FailedDownloadLeavesNoVenues()
        {
            using (var stands = new Stands())
            {
                // Both the local file and the server's hotspots.json are removed, so the failed
                // download has no earlier data to fall back on, and the fetch returns zero rows.
                File.Delete(VenueManager.LocalDataFile);
                File.Delete(Path.Combine(stands.DataDir, "hotspots.json"));
                var venueManager = stands.Kernel.Get<IVenueManager>();
                Events events = Watch(venueManager);

                venueManager.StartAsyncVenueUpdate();

                Assert.Equal("Network error", events.Next<string>("Failed"));
                Assert.Equal(0, venueManager.FetchVenuesFromLocalDataFile().Rows.Count);
            }
        }

        [Fact]
        public void MapUrlCentresOnTheVenueWithItsMarker()
        {
            var venue = new GeoCoordinate(50.7989, -1.1063);
            var map = new GoogleStaticMapConfig {MapCenterLocation = venue, ZoomLevel = 15, WidthPixels = 400, HeightPixels = 300};
            // This marker sets no Label, and the expected URL shows it rendered as label:Venue.
            map.Markers.Add(new GoogleMapMarkerConfig {Colour = GoogleMapMarkerConfig.GoogleMapMarkerColour.Blue, Location = venue});
            // This marker sets no Colour, yet it comes out as color:blue, so blue is what an unset
            // colour yields.
            map.Markers.Add(new GoogleMapMarkerConfig {Label = "H", Location = new GeoCoordinate(50.8, -1.1)});

            // The parameters appear in a fixed order: center, zoom, size as width x height
            // (400x300), one markers entry per marker in the order they were added, then
            // sensor=false.
            Assert.Equal("http://maps.portal-operator.example/maps/api/staticmap?center=50.7989,-1.1063&zoom=15&size=400x300" +
                         "&markers=color:blue|label:Venue|50.7989,-1.1063&markers=color:blue|label:H|50.8,-1.1&sensor=false",
                         VenueManagement.Utils.ConstructGoogleStaticMapUrl(map));
        }
    }
}
