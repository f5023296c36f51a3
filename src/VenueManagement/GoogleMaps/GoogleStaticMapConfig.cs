/*
 * Holds the settings for a static map: center, zoom level, pixel size and markers. The constructor
 * starts the marker list empty, so callers can add to it at once.
 */
using System.Collections;

namespace ZalbeLor.VenueManagement.GoogleMaps
{
    public class GoogleStaticMapConfig
    {
        public GeoCoordinate MapCenterLocation { get; set; }
        public int ZoomLevel { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public ArrayList Markers { get; set; }

        public GoogleStaticMapConfig()
        {
            Markers = new ArrayList();
        }
    }
}
