/*
 * Builds a static map request URL by appending query parameters to a configured base. It adds the
 * center, zoom and size, then one markers entry for each non-null marker, and ends with a fixed
 * sensor flag.
 */
using System;
using NLog;
namespace ZalbeLor.VenueManagement
{
    public class Utils
    {
        /// <summary>
        /// Construct a query string for the GoogleMap API based on the Parameters described in the specified map configuration object
        /// </summary>
        /// <param name="mapConfig"></param>
        /// <returns></returns>
        public static string ConstructGoogleStaticMapUrl(GoogleMaps.GoogleStaticMapConfig mapConfig)
        {
            String url = ProgramResources.CloudDefinitions.GoogleStaticMapUrlBase;

            // With no config, the base URL is returned unchanged, with no zoom, size or sensor
            // parameters.
            if ( mapConfig == null ) { return url; }
            // Without a center location, the zoom parameter follows the base directly, still with
            // its leading '&'.
            if ( mapConfig.MapCenterLocation != null )
            {
                url += "center=" + mapConfig.MapCenterLocation.ToString();
            }
            url += "&zoom=" + mapConfig.ZoomLevel;
            // Size is width by height; for example, 640 and 480 give '&size=640x480'.
            url += "&size=" + mapConfig.WidthPixels + "x" + mapConfig.HeightPixels;


            foreach ( GoogleMaps.GoogleMapMarkerConfig marker in mapConfig.Markers )
            {
                // Null entries in the marker list are skipped rather than adding an empty markers
                // parameter.
                if ( marker != null )
                {
                    url += "&markers=";
                    /* Set marker colour */
                    switch ( marker.Colour )
                    {
                        case GoogleMaps.GoogleMapMarkerConfig.GoogleMapMarkerColour.Blue:
                            url += "color:blue";
                            break;
                        case GoogleMaps.GoogleMapMarkerConfig.GoogleMapMarkerColour.Red:
                            url += "color:red";
                            break;
                        case GoogleMaps.GoogleMapMarkerConfig.GoogleMapMarkerColour.Black:
                            url += "color:black";
                            break;
                        case GoogleMaps.GoogleMapMarkerConfig.GoogleMapMarkerColour.Green:
                            url += "color:green";
                            break;
                        case GoogleMaps.GoogleMapMarkerConfig.GoogleMapMarkerColour.Yellow:
                            url += "color:yellow";
                            break;
                        // Any colour not matched above falls back to red, the same as Red.
                        default:
                            url += "color:red";
                            break;
                    }

                    url += "|label:";
                    /* Set marker label */
                    if ( string.IsNullOrEmpty(marker.Label ) )
                    {
                        url += "Venue";
                    }
                    else
                    {
                        url += marker.Label;
                    }
                    // A finished marker reads, for example, '&markers=color:blue|label:Venue|'
                    // followed by its location's text.
                    url += "|" + marker.Location.ToString();
                }
            }
            // The sensor flag is appended after all markers whenever a config was given.
            url += "&sensor=false";

            

            return url;

        }
    }
}
