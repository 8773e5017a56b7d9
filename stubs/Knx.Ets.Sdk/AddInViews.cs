// A stand-in for the ETS SDK (the host program, which can't be had here): the views through
// which ETS loads and calls a device configuration add-in.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using Knx.Ets.Sdk.Project;

namespace Knx.Ets.Sdk.AddIns.AddInViews
{
    /// <summary>An add-in that configures devices; ETS creates it, initializes it and asks it for its user interface.</summary>
    public interface IDeviceConfigurationAddIn : IDisposable
    {
        /// <summary>Gets the identifier of the app.</summary>
        string AppId { get; }

        /// <summary>Gets the configuration.</summary>
        XmlDocument Configuration { get; }

        /// <summary>Gets the user configuration.</summary>
        XmlDocument UserConfiguration { get; }

        /// <summary>Called when the selection in ETS has changed.</summary>
        void Ets4SelectionChanged(IEnumerable<DomObject> selectedObjects);

        /// <summary>Gets the user interface of the add-in.</summary>
        FrameworkElement GetAddInUI();

        /// <summary>Gets the user interface that configures the specified devices.</summary>
        FrameworkElement GetIxmebexUi(IEnumerable<Device> devices);

        /// <summary>Gets the control of the sidebar.</summary>
        FrameworkElement GetSidebarControl(IEnumerable<object> selectedObjects);

        /// <summary>Gets the properties of the sidebar.</summary>
        FrameworkElement GetSidebarProperties(IEnumerable<object> selectedObjects);

        /// <summary>Called once after the add-in has been created.</summary>
        void Initialize(IInitializationContext initializationContext);

        /// <summary>Called when a project is closing.</summary>
        void OnProjectClosing(Project.Project closingProject, bool changesSinceProjectOpened);

        /// <summary>Called when a project has been opened.</summary>
        void OnProjectOpened(Project.Project openedProject);

        /// <summary>Shows the configuration dialog.</summary>
        bool ShowConfigurationDialog(XmlDocument configuration, XmlDocument userConfiguration);

        /// <summary>Called when an item of the toolbar has been clicked.</summary>
        void ToolbarItemClick(string itemIdentifier);
    }

    /// <summary>What ETS hands to an add-in when it initializes it.</summary>
    public interface IInitializationContext
    {
        /// <summary>Gets the notifications of the host.</summary>
        IHostNotification HostNotification { get; }
    }

    /// <summary>The notifications of the host.</summary>
    public interface IHostNotification
    {
    }
}
