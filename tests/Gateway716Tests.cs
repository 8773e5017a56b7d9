/*
 * Exports the 716 test device to JSON, edits it with Newtonsoft JObject and imports it back into
 * the same device. The tests check the sections the export writes, which parameters change on
 * import, the item path reported for bad input, and how a custom Mapping chooses between value
 * rules by context. The Export and Import helpers each run one exporter or importer inside a using
 * block over a memory stream.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation;
using Xunit;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Tests
{
    /// <summary>
    /// The 716 JSON export and import, created as the add-in's view model creates them.
    /// </summary>
    public class Gateway716Tests
    {
        private static string Export(TestDevice device)
        {
            // The exported text is read from the stream inside the using block, before the
            // exporter is disposed.
            using (var exporter = new ModbusGateway716.ConfigurationExporter(new DeviceService(device.Device), new MemoryStream()))
            {
                exporter.Execute();
                return TestDevice.Text(exporter.Stream);
            }
        }

        private static void Import(TestDevice device, string json, Mapping mapping = null)
        {
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            // Without a mapping, the importer gets only the device service and stream; a custom
            // mapping is passed together with the 716 offset settings.
            using (var importer = mapping == null
                ? new ModbusGateway716.ConfigurationImporter(new DeviceService(device.Device), stream)
                : new ModbusGateway716.ConfigurationImporter(new DeviceService(device.Device), stream, ModbusGateway716.Common.OffsetSettings, mapping))
            {
                importer.Execute();
            }
        }

        private static void AssertJson(string expected, JToken actual)
        {
            // Both sides are reformatted through JToken, so spacing in the expected literal does
            // not matter, but property order does.
            Assert.Equal(JToken.Parse(expected).ToString(), actual.ToString());
        }

        [Fact]
        public void ExportWritesTheMappedJsonConfiguration()
        {
            var json = JObject.Parse(Export(TestDevice.Gateway716()));

            Assert.Equal("Modbus Gateway", (string)json["header"]["device_type"]);
            AssertJson(@"{ ""device_name"": ""Gateway 716"", ""polling_interval"": 1000 }", json["general"]);
            var slaves = (JArray)json["modbus_settings"]["slaves"];
            Assert.Equal(5, slaves.Count);
            // JSON "index" values count from 1: the fifth slave, at position 4, has index 5.
            AssertJson(@"{ ""index"": 5, ""unit_id"": 5, ""port"": 502, ""byte_order"": ""big_endian"", ""timeout"": 500 }", slaves[4]);
            AssertJson(@"[ {
                ""index"": 1,
                ""description_for_this_page"": ""Heating"",
                ""dataPoints"": [ { ""index"": 1, ""datapoint_type"": ""1_bit"", ""description"": ""Flow temperature"", ""register_address"": 100 } ]
            } ]", json["dataPointsPages"]);
        }

        [Fact]
        public void ImportWritesChangedValuesIntoTheDevice()
        {
            var device = TestDevice.Gateway716();
            var json = JObject.Parse(Export(device));
            json["general"]["polling_interval"] = 2000;
            json["modbus_settings"]["slaves"][1]["port"] = 5020;
            json["modbus_settings"]["slaves"][1]["byte_order"] = "little_endian";
            json["dataPointsPages"][0]["description_for_this_page"] = "Cooling";
            json["dataPointsPages"][0]["dataPoints"][0]["datapoint_type"] = "2_byte";
            // An extra "notes" array is added to the general section, and the import is expected
            // to finish without throwing.
            json["general"]["notes"] = new JArray(1, "two");

            Import(device, json.ToString());

            Assert.Equal(2000u, device.Value(1));
            // Parameter 15 keeps 502 while parameter 19 takes the edited 5020, so only the port of
            // the slave at position 1 changes.
            Assert.Equal(502u, device.Value(15));
            Assert.Equal(5020u, device.Value(19));
            // "little_endian" is written as 1 and, below, "2_byte" as 3, the numeric values behind
            // the mapped names.
            Assert.Equal(1u, device.Value(20));
            Assert.Equal("Cooling", device.Value(43));
            Assert.Equal(3u, device.Value(50));
            Assert.Equal(0u, device.Value(426));
        }

        [Fact]
        public void ImportOfInvalidJsonFailsWithItsPath()
        {
            var device = TestDevice.Gateway716();

            // The "port" property has no value, so the JSON is malformed; the reported path uses
            // the zero-based array position slaves[0], not the slave's "index" of 1.
            var exception = Assert.Throws<ExecuteException>(() => Import(device, @"{ ""modbus_settings"": { ""slaves"": [ { ""index"": 1, ""port"": } ] } }"));
            Assert.Equal("modbus_settings.slaves[0].port", exception.ItemPath);

            // Empty input fails with InvalidOperationException rather than ExecuteException.
            Assert.Throws<InvalidOperationException>(() => Import(device, ""));

            var json = JObject.Parse(Export(device));
            json["dataPointsPages"][0]["dataPoints"][0]["register_address"] = "none";
            // A string where a number is expected is well-formed JSON, so it fails as an
            // ExecuteException that wraps the FormatException and names the field's path.
            exception = Assert.Throws<ExecuteException>(() => Import(device, json.ToString()));
            Assert.Equal("dataPointsPages[0].dataPoints[0].register_address", exception.ItemPath);
            Assert.IsType<FormatException>(exception.InnerException);
        }

        [Fact]
        public void ImportPicksTheValueRuleWhoseContextMatches()
        {
            var document = new XmlDocument();
            // Two rules map "setting": offset 1 applies only when "kind" is 1 or 2, and offset 2
            // applies otherwise.
            document.LoadXml(@"<Mapping>
  <Enumerations />
  <Setters>
    <Setter OffsetSettingsIndex=""1"" MappedElementName=""pages"" MoveUpwardCount=""1"" />
    <Setter OffsetSettingsIndex=""1"" BaseIndexType=""Block"" MappedElementName=""page"" ArrayName=""pages"" />
    <Setter OffsetSettingsIndex=""1"" BaseIndexType=""Object"" MappedElementName=""point"" ArrayName=""points"" />
  </Setters>
  <Values>
    <RelativeValue OffsetSettingsIndex=""1"" BaseIndexType=""Object"" RelativeOffset=""0"" MappedElementName=""kind"" />
    <RelativeValue OffsetSettingsIndex=""1"" BaseIndexType=""Object"" RelativeOffset=""1"" Context=""kind=1,2"" ContextToClear=""kind"" MappedElementName=""setting"" />
    <RelativeValue OffsetSettingsIndex=""1"" BaseIndexType=""Object"" RelativeOffset=""2"" MappedElementName=""setting"" />
  </Values>
</Mapping>");
            var device = TestDevice.Gateway716();

            // Point 1 has kind 2, so its setting goes to offset 1; point 2 has kind 3, so its
            // setting goes to offset 2.
            Import(device, @"{ ""pages"": [ { ""index"": 1, ""points"": [
                { ""index"": 1, ""kind"": 2, ""setting"": ""Return temperature"" },
                { ""index"": 2, ""kind"": 3, ""setting"": 7 } ] } ] }", new Mapping(document));

            // Parameter 51 takes the first point's text, and parameter 52 keeps 100, since no rule
            // wrote it.
            Assert.Equal("Return temperature", device.Value(51));
            Assert.Equal(100u, device.Value(52));
            // For the second point, offset 1 is expected to be empty and offset 2 to hold 7.
            Assert.Equal("", device.Value(427));
            Assert.Equal(7u, device.Value(428));
        }
    }
}
