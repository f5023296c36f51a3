using System;

namespace ZalbeLor.VenueManagement
{
    /// <summary>
    /// A delegate that is fired when the venue manager completes its data 
    /// fetch task.
    /// 
    /// Presents a deserialised list of the venues to update the 
    /// present database.
    /// </summary>
    public delegate void VenueManagerApiVenueUpdateCompletedEventHandler(object sender, VenueData.VenueDataTableDataTable newVenueDataTable);

    /// <summary>
    /// A delegate that is called when the venue manager fails to fetch its data.
    /// 
    /// Reports the error encounted.
    /// </summary>
    public delegate void VenueManagerApiVenueUpdateFailedEventHandler(object sender, String reason);
}
