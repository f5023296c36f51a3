using System.Globalization;

namespace ZalbeLor.VenueManagement.GoogleMaps
{
    /// <summary>
    /// A point on the map, written "latitude,longitude" as the static map API takes it.
    /// </summary>
    public class GeoCoordinate
    {
        private readonly double _latitude;
        private readonly double _longitude;

        public GeoCoordinate(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
        }

        public override string ToString()
        {
            return _latitude.ToString(CultureInfo.InvariantCulture) + "," +
                   _longitude.ToString(CultureInfo.InvariantCulture);
        }
    }
}
