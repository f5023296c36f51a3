/*
 * Exposes a single update check that runs as a background process and takes one flag for
 * notification display.
 */
using System;
using System.Windows.Forms;
using Ninject;
using System.ServiceProcess;
using System.Timers;
using System.Net.NetworkInformation; 

namespace ZalbeLor.UpdateManagement
{
    public interface IUpdateManager
    {        
        void CheckForUpdateAsBackgroundProcess(Boolean forceShowAllNotifications);
    }
}
