// The start: a short host program that does ETS's part for an add-in, as ETS (the host program)
// can't be had here. It loads the add-in assembly named on its command line, initializes the
// add-in and opens its view of a stand-in 716 device in its main window.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Knx.Ets.Sdk.AddIns.AddInViews;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Tests;

namespace EtsHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            var addInType = assembly.GetTypes().Single(type => typeof(IDeviceConfigurationAddIn).IsAssignableFrom(type));
            var addIn = (IDeviceConfigurationAddIn)Activator.CreateInstance(addInType);
            addIn.Initialize(new InitializationContext());

            // The add-in takes the application's main window as the owner of its dialogs.
            var application = new Application();
            var window = new Window { Title = assembly.GetName().Name, Width = 1000, Height = 700 };
            application.MainWindow = window;
            window.Content = addIn.GetIxmebexUi(new[] { TestDevice.Gateway716().Device });
            application.Exit += (sender, e) => addIn.Dispose();
            application.Run(window);
        }

        private class InitializationContext : IInitializationContext, IHostNotification
        {
            public IHostNotification HostNotification => this;
        }
    }
}
