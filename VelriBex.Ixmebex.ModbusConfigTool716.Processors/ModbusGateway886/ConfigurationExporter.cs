using System.Diagnostics.CodeAnalysis;
using System.Threading;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway886
{
    /// <summary>
    /// Contains the logic to export a device configuration to a file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConfigurationExporter
        : VelriBex.Ixmebex.ModbusConfigTool716.Processors.ConfigurationExporter
    {
        /// <summary>
        /// <see cref="ConfigurationExporter(IDeviceService, System.IO.Stream, OffsetSettings[], CancellationToken)"/>
        /// </summary>
        public ConfigurationExporter(
            IDeviceService deviceService, 
            System.IO.Stream stream,
            CancellationToken cancellationToken = new CancellationToken())
            : this(deviceService, stream, Common.OffsetSettings, cancellationToken)
        {

        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ConfigurationExporter(
            IDeviceService deviceService, 
            System.IO.Stream stream,
            OffsetSettings[] offsetSettings,
            CancellationToken cancellationToken = new CancellationToken())
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {
        }
    }
}
