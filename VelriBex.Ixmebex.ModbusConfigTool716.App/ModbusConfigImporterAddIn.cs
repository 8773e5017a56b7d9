/*
 * Connects the tool to ETS as a device configuration add-in and puts shared state into the static
 * DataStore for the UI. Initialize stores the host notification. GetIxmebexUi stores the first
 * selected device and the ETS main window, then returns a MainView bound to a new MainViewModel.
 * The view model's commands read DataStore, so these calls must come before the user works in the
 * window. Dispose clears DataStore again, and most other interface members do nothing or return
 * null or false.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.AddIns.AddInViews;
using Knx.Ets.Sdk.Project;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.ViewModels;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Views;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App
{
    /// <summary>
    /// A 'KNX Add-In' is a plugin for KNX ETS.
    /// </summary>
    [AddIn("KNX Modbus TCP Gateway 716 ConfigTool", Version = "1.0.0", Publisher = "Sample Devices Ltd")]
    public class ModbusConfigImporterAddIn : IDeviceConfigurationAddIn
    {
        public string AppId
        {
            get => "M00C5-A018D";
        }

        public XmlDocument Configuration => null;
        public XmlDocument UserConfiguration => null;
        public void Dispose()
        {
            // Passing true is what makes Dispose(bool) clear the static DataStore properties.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Ets4SelectionChanged(IEnumerable<DomObject> selectedObjects)
        {
        }

        public FrameworkElement GetAddInUI()
        {
            return null;
        }

        public FrameworkElement GetIxmebexUi(IEnumerable<Device> devices)
        {
            if (devices != null)
            {
                // First() throws InvalidOperationException on an empty sequence. A null argument
                // leaves DataStore.Device as it was, which is null after ClearProperties.
                DataStore.Device = devices.First(); // at the moment, only single selection is supported
            }
            
            // this call starts the window
            MainView mainView;
            try
            {
                mainView = new MainView();
            }
            catch (Exception ex)
            {
                // The message is shown to the user, and the bare throw rethrows with the original
                // stack so the host still sees the failure.
                MessagePresenter.Error(ex.Message); 
                throw;
            }
            var viewModel = new MainViewModel();
            mainView.SetDataContext(viewModel);
            
            // The view model's file dialogs and Dispatcher.Invoke calls read this window, so it
            // must be set before any command runs.
            DataStore.EtsOwnerWindow = Application.Current.MainWindow; 
            
            return mainView;
        }

        public FrameworkElement GetSidebarControl(IEnumerable<object> selectedObjects)
        {
            return null;
        }

        public FrameworkElement GetSidebarProperties(IEnumerable<object> selectedObjects)
        {
            return null;
        }

        public void Initialize(IInitializationContext initializationContext)
        {
            DataStore.HostNotification = initializationContext.HostNotification;
        }

        public void OnProjectClosing(Knx.Ets.Sdk.Project.Project closingProject, bool changesSinceProjectOpened)
        {
        }

        public void OnProjectOpened(Knx.Ets.Sdk.Project.Project openedProject)
        {
        }

        public bool ShowConfigurationDialog(XmlDocument configuration, XmlDocument userConfiguration)
        {
            return false;
        }

        public void ToolbarItemClick(string itemIdentifier)
        {
            // Normally, no implementation is needed.
        }

        /// <summary>
        /// Clears the data store avoiding memory leaks.
        /// </summary>
        /// <param name="disposing">If true, this method was explicitly called by the caller, otherwise by the garbage collector.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on an explicit Dispose.
                DataStore.ClearProperties();
            }
        }
    }
}
