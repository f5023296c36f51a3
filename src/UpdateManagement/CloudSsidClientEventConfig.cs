using System;
using System.Collections.Generic;

namespace ZalbeLor.UpdateManagement
{
    /// <summary>
    /// A delegate that is fired when the client completes its data 
    /// fetch task.
    /// 
    /// Presents a deserialised list of cloud SSIDs.
    /// </summary>
    public delegate void CloudSsidClientCompletedEventHandler(object sender, List<CloudSsid> cloudSsids);

    /// <summary>
    /// A delegate that is called when the client fails to fetch its data.
    /// 
    /// Reports the error encounted.
    /// </summary>
    public delegate void CloudSsidClientFailedEventHandler(object sender, String reason);
}
