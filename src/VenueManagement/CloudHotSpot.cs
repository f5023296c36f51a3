namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// A venue of the operator's, as the hotspot list of the web based API carries it.
    /// </summary>
    public class CloudHotSpot
    {
        public string Name { get; set; }
        public string VenueType { get; set; }
        public CloudHotSpotAddress Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
