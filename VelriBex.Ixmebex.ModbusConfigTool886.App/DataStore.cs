namespace VelriBex.Ixmebex.ModbusConfigTool716.App
{
    using System.Windows;
    using Knx.Ets.Sdk.AddIns.AddInViews;
    using Knx.Ets.Sdk.Project;

    /// <summary>
    /// Provides global data shared by AddIn and app logic
    /// </summary>
    public static class DataStore
    {
        /// <summary>
        /// Gets or sets the device comming from ETS
        /// </summary>
        public static Device Device { get; set; }

        /// <summary>
        /// Gets or sets the main window of ETS
        /// </summary>
        public static Window EtsOwnerWindow { get; set; }

        /// <summary>
        /// Gets the host notification of ETS
        /// </summary>
        public static IHostNotification HostNotification { get; internal set; }

        /// <summary>
        /// Clears properties
        /// </summary>
        public static void ClearProperties()
        {
            // Clearing all three lets a later GetIxmebexUi or Initialize start from empty state
            // instead of the last device, window and notification.
            Device = null;
            EtsOwnerWindow = null;
            HostNotification = null;
        }
    }
}
