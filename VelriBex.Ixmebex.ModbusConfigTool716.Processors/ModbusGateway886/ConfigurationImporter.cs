using System.Diagnostics.CodeAnalysis;
using System.Threading;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway886
{
    /// <summary>
    /// Contains the logic to import a device configuration from a file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConfigurationImporter
        : VelriBex.Ixmebex.ModbusConfigTool716.Processors.ConfigurationImporter
    {
        /// <summary>
        /// <see cref="ConfigurationImporter(IDeviceService, System.IO.Stream, OffsetSettings[], CancellationToken)"/>
        /// </summary>
        public ConfigurationImporter(
            IDeviceService deviceService, 
            System.IO.Stream stream, 
            CancellationToken cancellationToken = default(CancellationToken))
            : this(deviceService, stream, Common.OffsetSettings, cancellationToken)
        {

        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ConfigurationImporter(
            IDeviceService deviceService, 
            System.IO.Stream stream, 
            OffsetSettings[] offsetSettings, 
            CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {
        }
    }
}
