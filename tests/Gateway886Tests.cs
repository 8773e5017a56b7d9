/*
 * Round-trip tests for the 886 gateway's configuration export and import. Each test builds a
 * device from TestDevice.Gateway886 and runs an exporter or importer over an in-memory stream
 * through the Export and Import helpers. It then checks the XML or the parameter values by index.
 * Import writes into the same device object that Export reads, so a test can export, edit the
 * XDocument and import it back into that device.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions;
using Xunit;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Tests
{
    public class Gateway886Tests
    {
        /// <summary>
        /// Runs the exporter to completion and parses what it wrote. The stream is read through
        /// TestDevice.Text while the exporter is still undisposed.
        /// </summary>
        private static XDocument Export(TestDevice device, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var exporter = new ModbusGateway886.ConfigurationExporter(new DeviceService(device.Device), new MemoryStream(), cancellationToken))
            {
                exporter.Execute();
                return XDocument.Parse(TestDevice.Text(exporter.Stream));
            }
        }

        private static void Import(TestDevice device, string xml)
        {
            // The XML is encoded as UTF-8 bytes and read by the importer from a fresh stream.
            // Results land directly in device.Device's parameter instances.
            using (var importer = new ModbusGateway886.ConfigurationImporter(new DeviceService(device.Device), new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                importer.Execute();
            }
        }

        [Fact]
        public void ExportWritesFoldersSettersAndOffsets()
        {
            // Channel_description is block 0 at relativeOffset 0 (index 24) and
            // use_second_register is offset 1 (25). Object 0's register_address is 28 + 0, and
            // object 1's is 245 + 0. Alarm text is absent because parameter 25 is 1, and neither
            // the Device_Description block nor the ruler separator yields an element.
            var expected = XDocument.Parse(@"<parameters>
  <header>
    <version value=""1.0.0"" />
    <manufacturer value=""Example Devices Inc."" />
    <device_type value=""Modbus Gateway"" />
  </header>
  <general>
    <baud_rate value=""1"" index=""0"" />
    <response_timeout value=""500"" index=""1"" />
  </general>
  <channel_1>
    <registers>
      <set offsetSettingsIndex=""0"" />
      <set baseIndexType=""Block"" baseIndex=""0"" />
      <channel_description value=""Heating"" relativeOffset=""0"" />
      <use_second_register value=""1"" relativeOffset=""1"" />
      <first_register>
        <set baseIndexType=""Object"" baseIndex=""0"" />
        <register_address value=""100"" relativeOffset=""0"" />
        <register_type value=""0"" relativeOffset=""1"" />
      </first_register>
      <second_register>
        <set baseIndexType=""Object"" baseIndex=""1"" />
        <register_address value=""200"" relativeOffset=""0"" />
        <register_type value=""1"" relativeOffset=""1"" />
      </second_register>
    </registers>
  </channel_1>
</parameters>");

            // Compared as strings, so both element order and attribute order matter.
            Assert.Equal(expected.ToString(), Export(TestDevice.Gateway886()).ToString());
        }

        [Fact]
        public void ImportWritesChangedValuesIntoTheDevice()
        {
            var device = TestDevice.Gateway886();
            var document = Export(device);
            document.Descendants("baud_rate").Single().SetAttributeValue("value", "0");
            document.Descendants("register_address").Last().SetAttributeValue("value", "250");

            Import(device, document.ToString());

            // Index 0 is the baud rate and 245 is the second register's address. Index 28 checks
            // that the untouched first address kept 100.
            Assert.Equal(0u, device.Value(0));
            Assert.Equal(100u, device.Value(28));
            Assert.Equal(250u, device.Value(245));
        }

        [Fact]
        public void ImportOfAnOffsetPastItsOffsetSettingsFailsWithThePath()
        {
            var device = TestDevice.Gateway886();

            // relativeOffset 0 from object 0 maps to index 28, while relativeOffset 60000 reaches
            // past what offset settings 0 describe.
            var exception = Assert.Throws<ExecuteException>(() => Import(device, @"<parameters>
  <registers>
    <set offsetSettingsIndex=""0"" />
    <set baseIndexType=""Object"" baseIndex=""0"" />
    <register_address value=""101"" relativeOffset=""0"" />
    <register_address value=""102"" relativeOffset=""60000"" />
  </registers>
</parameters>"));

            // The path counts same-named siblings from zero, so the second register_address is
            // [1].
            Assert.Equal("registers.register_address[1]", exception.ItemPath);
            Assert.IsType<InvalidOperationException>(exception.InnerException);
            // The first element was written before the failure, so the importer applies values as
            // it goes rather than all at once.
            Assert.Equal(101u, device.Value(28));
        }

        [Fact]
        public void ExportLeavesOutHiddenReadOnlyAndUnselectedParameters()
        {
            var device = TestDevice.Gateway886();
            // Setting 25 to 0 flips both choose blocks: alarm text appears, and the second
            // register's parameters drop out, leaving second_register empty.
            device.Device.ParameterInstanceRefs[25].Value = 0u;

            var document = Export(device);

            Assert.Equal("Off", document.Descendants("alarm_text").Single().Attribute("value").Value);
            Assert.Empty(document.Descendants("second_register").Single().Elements());
            // last_error_code is read-only and ethernet_ip is inactive, so neither is written.
            Assert.Empty(document.Descendants("last_error_code"));
            Assert.Empty(document.Descendants("ethernet_ip"));
        }

        [Fact]
        public void CancelledExportStops()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // The token is cancelled before the exporter starts. Assert.Throws requires exactly
            // OperationCanceledException, not a derived type.
            cancellationTokenSource.Cancel();

            Assert.Throws<OperationCanceledException>(() => Export(TestDevice.Gateway886(), cancellationTokenSource.Token));
        }
    }
}
