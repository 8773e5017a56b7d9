/*
 * Assembles in-memory ETS devices for the processor tests. A TestDevice wraps one Device, and
 * fluent Parameter calls fill its ParameterInstanceRefs list so that each parameter's list
 * position equals the number in its "P-" id. Dynamic then loads the dynamic XML, whose
 * ParameterRefRef RefIds point back at those ids. Gateway716 and Gateway886 chain these calls into
 * two complete fixtures, and Value and Text let tests read back parameter values and exporter
 * output.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Tests
{
    /// <summary>
    /// Builds stand-in devices: the parameters at their indexes, and the dynamic configuration.
    /// </summary>
    internal class TestDevice
    {
        /// <summary>
        /// Product is what the 886 export shows as device_type.
        /// </summary>
        public Device Device { get; } = new Device { Name = "Gateway", Description = "Test gateway", Product = "Modbus Gateway" };

        /// <summary>
        /// Sets the parameter at the index; the indexes before it that have none yet get hidden
        /// (inactive, no access) parameters.
        /// </summary>
        public TestDevice Parameter(int index, string text, object value, Access access = Access.ReadWrite, bool isActive = true, ParameterType type = null)
        {
            var instances = Device.ParameterInstanceRefs;
            // Padding keeps list position equal to index, which the Id "P-" + index relies on. For
            // example, setting index 24 right after index 3 first adds reserved entries 4 to 23.
            while (instances.Count <= index)
            {
                instances.Add(Instance(instances.Count, "Reserved " + instances.Count, 0u, Access.None, false, null));
            }

            // An existing entry, reserved or not, is replaced outright, including its access and
            // active flag.
            instances[index] = Instance(index, text, value, access, isActive, type);
            return this;
        }

        public TestDevice Dynamic(string xml)
        {
            // Each call makes a new XmlDocument, so the last Dynamic call wins.
            Device.Hardware2Program.ApplicationProgram.Dynamic = new XmlDocument();
            Device.Hardware2Program.ApplicationProgram.Dynamic.LoadXml(xml);
            return this;
        }

        /// <summary>
        /// Returns the stored object unconverted, so callers must compare with the same type it was
        /// set with, such as uint.
        /// </summary>
        public object Value(int index) => Device.ParameterInstanceRefs[index].Value;

        public static ParameterTypeRestriction Enumeration(string name, params string[] texts)
        {
            var type = new ParameterTypeRestriction { Name = name };
            // Each text's value is its position. Enumeration("BaudRate", "9600", "19200") gives
            // 9600 the value 0 and 19200 the value 1, which is why baud_rate exports as "1".
            type.Enumerations.AddRange(texts.Select((text, value) => new TypeRestrictionEnumeration { Text = text, Value = (uint)value }));
            return type;
        }

        /// <summary>
        /// ToArray copies the whole buffer regardless of the stream's position, so no seek back to
        /// the start is needed after writing. The argument must be a MemoryStream or the cast
        /// throws.
        /// </summary>
        public static string Text(Stream stream) => new StreamReader(new MemoryStream(((MemoryStream)stream).ToArray())).ReadToEnd();

        private static ParameterInstanceRef Instance(int index, string text, object value, Access access, bool isActive, ParameterType type)
        {
            // The value is stored in both the Parameter and the instance. A null type becomes an
            // empty ParameterType.
            var parameter = new Knx.Ets.Sdk.Product.Parameter { Text = text, Value = value, ParameterType = type ?? new ParameterType() };
            // This Id format must match the RefIds written in the dynamic XML.
            var parameterRef = new ParameterRef { Id = "P-" + index, Name = text, Access = access, Parameter = parameter };
            return new ParameterInstanceRef { ParameterRef = parameterRef, IsActive = isActive, Value = value };
        }

        /// <summary>
        /// A 716 device: general parameters at absolute indexes, the five slaves (objects of 4
        /// parameters from index 14) and a data point page (block 0 from index 43) with an enabled
        /// data point (object 0 from index 50) and a disabled one (object 1 from index 426).
        /// </summary>
        public static TestDevice Gateway716()
        {
            var device = new TestDevice()
                .Parameter(0, "Name of the device", "Gateway 716")
                .Parameter(1, "Polling interval in ms", 1000u)
                .Parameter(43, "Description for this page", "Heating")
                .Parameter(50, "Datapoint type", 1u, type: Enumeration("DatapointType", "Disabled", "1 bit", "1 byte", "2 byte"))
                .Parameter(51, "Description", "Flow temperature")
                .Parameter(52, "Register address", 100u)
                .Parameter(426, "Datapoint type", 0u, type: Enumeration("DatapointType", "Disabled", "1 bit", "1 byte", "2 byte"))
                .Parameter(427, "Description", "")
                .Parameter(428, "Register address", 0u);
            var slaves = "";
            // Slave 0 takes indexes 14 to 17 and slave 4 takes 30 to 33. Unit IDs run from 1 to 5.
            for (var slave = 0; slave < 5; slave++)
            {
                var index = 14 + (slave * 4);
                device.Parameter(index, "Unit ID of the slave", (uint)slave + 1)
                    .Parameter(index + 1, "TCP port", 502u)
                    .Parameter(index + 2, "Byte order", 0u, type: Enumeration("ByteOrder", "Big endian", "Little endian"))
                    .Parameter(index + 3, "Timeout in ms", 500u);
                // Each slave adds a numbered separator and its four refs to the text later placed
                // in the ModbusSettings block.
                slaves += $@"<ParameterSeparator Text=""Slave {slave + 1}"" />
      <ParameterRefRef RefId=""P-{index}"" /><ParameterRefRef RefId=""P-{index + 1}"" />
      <ParameterRefRef RefId=""P-{index + 2}"" /><ParameterRefRef RefId=""P-{index + 3}"" />
      ";
            }

            // The padded indexes 2 to 13, 34 to 42, 44 to 49 and 53 to 425 stay reserved and are
            // referenced nowhere in this XML.
            return device.Dynamic($@"<Dynamic>
  <ChannelIndependentBlock>
    <ParameterBlock Name=""General"" Text=""General"">
      <ParameterRefRef RefId=""P-0"" />
      <ParameterRefRef RefId=""P-1"" />
    </ParameterBlock>
    <ParameterBlock Name=""ModbusSettings"" Text=""Modbus settings"">
      {slaves}
    </ParameterBlock>
  </ChannelIndependentBlock>
  <Channel Text=""Data points"">
    <ParameterBlock Name=""Page1"" Text=""Data points page 1"">
      <ParameterRefRef RefId=""P-43"" />
      <ParameterSeparator Text=""Data point 1"" />
      <ParameterRefRef RefId=""P-50"" /><ParameterRefRef RefId=""P-51"" /><ParameterRefRef RefId=""P-52"" />
      <ParameterSeparator Text=""Data point 2"" />
      <ParameterRefRef RefId=""P-426"" /><ParameterRefRef RefId=""P-427"" /><ParameterRefRef RefId=""P-428"" />
    </ParameterBlock>
  </Channel>
</Dynamic>");
        }

        /// <summary>
        /// A 886 device: absolute parameters before index 24, then block 0 of the offset
        /// settings (parameters 24 to 27) and its objects 0 (from 28) and 1 (from 245); object 1
        /// is shown while "Use second register" is 1 or 2, "Alarm text" while it is 0.
        /// </summary>
        public static TestDevice Gateway886() => new TestDevice()
            .Parameter(0, "Baud rate", 1u, type: Enumeration("BaudRate", "9600", "19200"))
            .Parameter(1, "Response timeout", 500u)
            .Parameter(2, "Last error code", 0u, Access.Read)
            .Parameter(3, "Ethernet IP", 0u, isActive: false)
            .Parameter(24, "Channel description", "Heating")
            .Parameter(25, "Use second register", 1u)
            .Parameter(26, "Alarm text", "Off")
            .Parameter(28, "Register address", 100u)
            .Parameter(29, "Register type", 0u, type: Enumeration("RegisterType", "Holding", "Input"))
            .Parameter(245, "Register address", 200u)
            .Parameter(246, "Register type", 1u, type: Enumeration("RegisterType", "Holding", "Input"))
            .Dynamic(@"<Dynamic>
  <ChannelIndependentBlock>
    <ParameterBlock Name=""Device_Description"" Text=""Device description"">
      <ParameterRefRef RefId=""P-1"" />
    </ParameterBlock>
    <ParameterBlock Name=""General"" Text=""General"">
      <ParameterRefRef RefId=""P-0"" />
      <ParameterRefRef RefId=""P-1"" />
      <ParameterRefRef RefId=""P-2"" />
      <ParameterRefRef RefId=""P-3"" />
    </ParameterBlock>
  </ChannelIndependentBlock>
  <Channel Text=""Channel 1"">
    <ParameterBlock Name=""Registers"" Text=""Registers"">
      <ParameterRefRef RefId=""P-24"" />
      <ParameterRefRef RefId=""P-25"" />
      <ParameterSeparator Text=""First register"" />
      <ParameterRefRef RefId=""P-28"" />
      <ParameterRefRef RefId=""P-29"" />
      <ParameterSeparator Text="""" UIHint=""HorizontalRuler"" />
      <choose ParamRefId=""P-25"">
        <when test=""0"">
          <ParameterRefRef RefId=""P-26"" />
        </when>
      </choose>
      <ParameterSeparator Text=""Second register"" />
      <choose ParamRefId=""P-25"">
        <when test=""= 1 2"">
          <ParameterRefRef RefId=""P-245"" />
          <ParameterRefRef RefId=""P-246"" />
        </when>
      </choose>
    </ParameterBlock>
  </Channel>
</Dynamic>");
    }
}
