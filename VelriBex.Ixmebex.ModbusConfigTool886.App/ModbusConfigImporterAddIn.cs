/*
 * Implements the ETS device-configuration add-in interface. Only Initialize, GetIxmebexUi and
 * Dispose do work: they hand the host notification, the first supplied device and the ETS main
 * window to app code through the static DataStore, and Dispose clears it again. Every other member
 * returns null or false, or does nothing.
 */
namespace VelriBex.Ixmebex.ModbusConfigTool716.App
{
    using System;
    using System.AddIn;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Knx.Ets.Sdk.AddIns.AddInViews;
    using Knx.Ets.Sdk.Project;
    using UI.Helper;
    using UI.ViewModels;
    using UI.Views;

    /// <summary>
    /// Host for the Modbus configuration tool AddinView
    /// </summary>
    [AddIn("KNX Modbus RTU Gateway 886.1 ConfigTool", Version = "1.0.1", Publisher = "Example Devices Ltd")]
    public class ModbusConfigImporterAddIn : IDeviceConfigurationAddIn
    {
        /// <inheritdoc />
        public string AppId => "YOUR-ETS-APP-ID";

        /// <inheritdoc/>
        public System.Xml.XmlDocument Configuration => null;

        /// <inheritdoc/>
        public System.Xml.XmlDocument UserConfiguration => null;

        /// <inheritdoc/>
        public void Dispose()
        {
            // Passes true so the shared DataStore state is cleared, then tells the runtime not to
            // finalize this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public void Ets4SelectionChanged(IEnumerable<DomObject> selectedObjects)
        {
        }

        /// <inheritdoc />
        public FrameworkElement GetAddInUI()
        {
            return null;
        }

        /// <inheritdoc />
        public FrameworkElement GetIxmebexUi(IEnumerable<Device> devices)
        {
            if(devices != null)
            {
                // First throws on an empty sequence, and any devices after the first are ignored;
                // a null sequence leaves any earlier DataStore.Device in place.
                DataStore.Device = devices.First();
            }

            MainView mainView;
            try
            {
                mainView = new MainView();
            }
            catch (Exception ex)
            {
                // The message is shown to the user and the exception is rethrown with its stack
                // trace, so ETS still sees the failure; DataStore.Device has already been set by
                // now.
                MessagePresenter.Error(ex.Message);
                throw;
            }

            // The view model is created only after the view constructor succeeds.
            var mainViewModel = new MainViewModel();

            mainView.SetDataContext(mainViewModel);

            // store current ETS window handle
            DataStore.EtsOwnerWindow = Application.Current.MainWindow;

            // The owner window is stored only once the view was built, so a failing MainView
            // leaves the earlier value unchanged.
            return mainView;
        }

        /// <inheritdoc />
        public FrameworkElement GetSidebarControl(IEnumerable<object> selectedObjects)
        {
            return null;
        }

        /// <inheritdoc />
        public FrameworkElement GetSidebarProperties(IEnumerable<object> selectedObjects)
        {
            return null;
        }

        /// <inheritdoc />
        public void Initialize(IInitializationContext initializationContext)
        {
            // Keeps the host's notification object for app code until Dispose clears it.
            DataStore.HostNotification = initializationContext.HostNotification;
        }

        /// <inheritdoc />
        public void OnProjectClosing(Project closingProject, bool changesSinceProjectOpened)
        {
        }

        /// <inheritdoc />
        public void OnProjectOpened(Project openedProject)
        {
        }

        /// <inheritdoc />
        public bool ShowConfigurationDialog(System.Xml.XmlDocument configuration, System.Xml.XmlDocument userConfiguration)
        {
            return false;
        }

        /// <inheritdoc />
        public void ToolbarItemClick(string itemIdentifier)
        {
        }

        /// <summary>
        /// Disposes this instance, freeing unmanaged or managed and unmanaged ressources
        /// </summary>
        /// <param name="disposing">
        /// True to free both managed and unmanaged ressources, otherwise only unmanaged ressources will be freed
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the shared static state is released; with disposing false nothing happens.
                DataStore.ClearProperties();
            }
        }
    }
}
