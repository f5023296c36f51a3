namespace ZalbeLor.VenueManagement.GoogleMaps
{
    /// <summary>
    /// A marker drawn on a static map.
    /// </summary>
    public class GoogleMapMarkerConfig
    {
        public enum GoogleMapMarkerColour
        {
            Blue,
            Red,
            Black,
            Green,
            Yellow
        }

        public GoogleMapMarkerColour Colour { get; set; }
        public string Label { get; set; }
        public GeoCoordinate Location { get; set; }
    }
}
