using System.Windows;
using Knx.Ets.Sdk.AddIns.AddInViews;
using Knx.Ets.Sdk.Project;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App
{
    /// <summary>
    /// This static class holds data across windows.
    /// </summary>
    public static class DataStore
    {
        /// <summary>
        /// Gets, sets the ETS device to access.
        /// </summary>
        public static Device Device { get; set;}
        /// <summary>
        /// Gets, sets the the main window of ETS to define the owner in message boxes.
        /// <remarks>When the dialog is opened via ribbon button, the owner must be set this way.</remarks>
        /// </summary>
        public static Window EtsOwnerWindow { get; set;}
        /// <summary>
        /// Gets, sets the <see cref="IHostNotification"/> property.
        /// </summary>
        public static IHostNotification HostNotification{ get; internal set; }
        
        /// <summary>
        /// Clears all properties avoiding memory leaks.
        /// </summary>
        public static void ClearProperties()
        {
            // This is called from the add-in's Dispose. After it runs, any code that uses these
            // properties sees null until GetIxmebexUi and Initialize set them again.
            Device = null;
            EtsOwnerWindow = null;
           HostNotification = null;
        }
    }
}
