using System;
using System.Collections.Generic;

namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// A delegate that is fired when the client completes its data 
    /// fetch task.
    /// 
    /// Presents a deserialised list of cloud hotspots.
    /// </summary>
    public delegate void CloudHotSpotClientCompletedEventHandler(object sender, List<CloudHotSpot> cloudHotSpots);

    /// <summary>
    /// A delegate that is called when the client fails to fetch its data.
    /// 
    /// Reports the error encounted.
    /// </summary>
    public delegate void CloudHotSpotClientFailedEventHandler(object sender, String reason);
}
