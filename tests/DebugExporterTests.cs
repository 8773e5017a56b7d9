/*
 * Runs the parameter and standard-mapping debug exporters over the 886 test device with the 716
 * offset settings. The parameter export is checked as semicolon-separated text with a header row.
 * The standard mapping is loaded back as XML through Mapping and queried by absolute index and by
 * relative offset.
 */
using System.IO;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.DebugExporters;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation;
using Xunit;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Tests
{
    /// <summary>
    /// The debug exporters run with the 716 offset settings, as the add-ins create them.
    /// </summary>
    public class DebugExporterTests
    {
        [Fact]
        public void ParameterExportWritesARowPerParameter()
        {
            var device = TestDevice.Gateway886();
            string[] rows;
            using (var exporter = new ParameterExporter(new DeviceService(device.Device), new MemoryStream(), ModbusGateway716.Common.OffsetSettings))
            {
                exporter.Execute();
                // Carriage returns are dropped before splitting on newlines, so the row count does
                // not depend on the line ending the exporter writes.
                rows = TestDevice.Text(exporter.Stream).Replace("\r", "").Split('\n');
            }

            // One header row and one row per parameter instance, plus one more element, which a
            // text ending in a newline yields as a trailing empty string when split.
            Assert.Equal(1 + device.Device.ParameterInstanceRefs.Count + 1, rows.Length);
            Assert.Equal("Index;Offsets;Id;Name;Access;Text;DefaultValue;.NET Type;Type;EnumerationName;EnumerationValues", rows[0]);
            // Row n + 1 holds parameter n because row 0 is the header; the enumeration field is
            // quoted with its inner quotes doubled.
            Assert.Equal("0;---;P-0;Baud rate;ReadWrite;Baud rate;1;System.UInt32;Knx.Ets.Sdk.Product.ParameterTypeRestriction;BaudRate;\"\"\"9600\"\" = 0 / \"\"19200\"\" = 1\"", rows[1]);
            Assert.Equal("25;0-Object:3;P-25;Use second register;ReadWrite;Use second register;1;System.UInt32;Knx.Ets.Sdk.Product.ParameterType;;", rows[26]);
            Assert.Equal("43;1-Block:0;P-43;Reserved 43;None;Reserved 43;0;System.UInt32;Knx.Ets.Sdk.Product.ParameterType;;", rows[44]);
            // The offset column reads as settings index, base index type and relative offset:
            // parameter 245 is 1-Object:195, the same key the mapping test looks up.
            Assert.Equal("245;1-Object:195;P-245;Register address;ReadWrite;Register address;200;System.UInt32;Knx.Ets.Sdk.Product.ParameterType;;", rows[246]);
        }

        [Fact]
        public void StandardMappingMapsTheReadWriteParameters()
        {
            var device = TestDevice.Gateway886();
            var document = new XmlDocument();
            using (var exporter = new StandardMappingExporter(new DeviceService(device.Device), new MemoryStream(), ModbusGateway716.Common.OffsetSettings))
            {
                exporter.Execute();
                document.LoadXml(TestDevice.Text(exporter.Stream));
            }

            var mapping = new Mapping(document);

            // Parameter 0, "Baud rate", maps to its snake-case name, and its enumeration item 1
            // maps to the same "19200" text the parameter row lists.
            Assert.Equal("baud_rate", mapping.GetValue(0).MappedElementName);
            Assert.Equal("19200", mapping.GetValue(0).ReferencedEnumeration.GetItem(1u).MappedValue);
            Assert.Null(mapping.GetValue(2));
            // Parameters 24 and 28 share the relative offset 0-Object:2; the first one is mapped.
            Assert.Equal("channel_description", mapping.GetValue(0, BaseIndexType.Object, 2).MappedElementName);
            Assert.Equal("register_address", mapping.GetValue(1, BaseIndexType.Object, 195).MappedElementName);
            // An enumeration item can also be found by its mapped text, here "input", giving value
            // 1.
            Assert.Equal(1u, mapping.GetValue(1, BaseIndexType.Object, 196).ReferencedEnumeration.GetItem("input").Value);
        }
    }
}
