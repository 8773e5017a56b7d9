/*
 * Ties the gateway's configuration import to the Transformation.Json importer and adds only
 * constructors. The short constructor fills in Common.OffsetSettings and Common.Mapping, then
 * chains to the full one, which passes every argument to the base.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway716
{
    [ExcludeFromCodeCoverage]
    public class ConfigurationImporter : Transformation.Json.ConfigurationImporter
    {
        /// <summary>
        /// Uses the same offset settings and mapping as the exporter, so an exported document can
        /// be imported back.
        /// </summary>
        public ConfigurationImporter(IDeviceService deviceService, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
            : this(deviceService, stream, Common.OffsetSettings, Common.Mapping, cancellationToken)
        { }

        /// <summary>
        /// Lets callers supply their own offset settings and mapping, for example to import with a
        /// different layout.
        /// </summary>
        public ConfigurationImporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, mapping, cancellationToken)
        { }
    }
}
