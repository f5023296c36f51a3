using System.Linq;

namespace ZalbeLor.UpdateManagement
{
    /// <summary>
    /// AlwaysShow is the zero value, so an unset field defaults to it, and reordering changes that
    /// default.
    /// </summary>
    public enum UpdateNotificationState
    {
        /// <summary>
        /// Always show the message balloon
        /// </summary>
        AlwaysShow,
        /// <summary>
        /// Only show the message balloon and full dialog for a version update check
        /// </summary>
        UserInitiatedCheckOnly,
        /// <summary>
        /// A dialog is displayed. This flags prevents the system from double
        /// displaying update information. 
        /// </summary>
        DialogCurrentlyDisplayed
    }
}
