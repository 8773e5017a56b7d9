/*
 * Supplies the Modbus Gateway 716 defaults that the exporter's shorter constructor passes to its
 * base: a property mapping parsed from an embedded XML resource, and a fixed table of three offset
 * settings. Both getters build new objects on every read.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Properties;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway716
{
    [ExcludeFromCodeCoverage]
    public static class Common
    {
        /// <summary>
        /// Gets the property mapping for the Modbus Gateway 716.
        /// </summary>
        public static Mapping Mapping
        {
            get
            {
                // Each read parses the resource again, so every caller gets its own Mapping
                // instance and pays the parsing cost each time.
                var document = new XmlDocument();
                document.LoadXml(Resources.ModbusGateway716Mapping);

                return new Mapping(document);
            }
        }

        /// <summary>
        /// Gets the offset settings for the Modbus Gateway 716.
        /// </summary>
        public static OffsetSettings[] OffsetSettings
        {
            get
            {
                // A new array is returned each time, so a caller that changes it does not affect
                // later reads.
                return new[]
                {
                    new OffsetSettings(0x000E, 0x0021, 0x0004, 0x0005, 0x0000),
                    new OffsetSettings(0x002B, 0x17009, 0x0178, 0x000A, 0x0007),
                    new OffsetSettings(0x1700A, 0x18391, 0x0032, 0x000A, 0x0000)
                };
            }
        }
    }
}
