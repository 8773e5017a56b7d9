/*
 * Writes a semicolon-separated table of the device's parameters to the processor's stream, with
 * one header row and then one row per parameter instance reference. Execute reads the parameters
 * through the device service, then walks the device's parameter instance references in order.
 * Before each row it checks the cancellation token and reports progress. For each parameter it
 * finds the offset settings entry that covers its index and whether the offset is block-relative
 * or object-relative. The device is reached by casting the device service to
 * Devices.DeviceService.
 */
namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.DebugExporters
{
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

    /// <summary>
    /// Exports ETS device parameters.
    /// </summary>
    [ExcludeFromCodeCoverage] // HACK: This is not a production component.
    public class ParameterExporter : Processor
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterExporter"/> class.
        /// </summary>
        /// <param name="deviceService">
        /// The device service.
        /// </param>
        /// <param name="stream">
        /// The stream to receive the exported parameters.
        /// </param>
        /// <param name="offsetSettings">
        /// The offset settings.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Either <paramref name="deviceService"/> or <paramref name="stream"/> is a null reference.
        /// </exception>
        public ParameterExporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {
        }
        #endregion Construction

        #region Methods

        /// <summary>
        /// Performs the current operation.
        /// </summary>
        public override void Execute()
        {
            this.CancellationToken.ThrowIfCancellationRequested();

            // The final argument true leaves the stream open after the writer is done, so the
            // caller keeps ownership of it. For that reason the writer is flushed at the end
            // instead of being disposed.
            var writer = new StreamWriter(this.Stream, Encoding.UTF8, DefaultBufferSize, true);

            // Formats a value with the invariant culture, and a null value becomes an empty field.
            // The field is wrapped in quotes when it holds a quote, semicolon, CR or LF, and inner
            // quotes are doubled, so a"b is written as "a""b". A separator follows unless
            // addSeparator is false, which is passed for the last column of each row.
            void write(object value, bool addSeparator)
            {
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);

                if (text.Contains("\"") || text.Contains(";") || text.Contains("\r") || text.Contains("\n"))
                {
                    writer.Write("\"");
                    writer.Write(text.Replace("\"", "\"\""));
                    writer.Write("\"");
                }
                else
                {
                    writer.Write(text);
                }

                if (addSeparator)
                {
                    writer.Write(";");
                }
            }

            this.ReportProgressChanged(ProgressMessages.StartExecution, null, InformationLevel.Default, 0, 0, true);

            this.DeviceService.ReadParameters();

            write("Index", true);
            write("Offsets", true);
            write("Id", true);
            write("Name", true);
            write("Access", true);
            write("Text", true);
            write("DefaultValue", true);
            write(".NET Type", true);
            write("Type", true);
            write("EnumerationName", true);
            write("EnumerationValues", false);
            writer.WriteLine();

            var percentProgress = 0;

            // The count is read up front so that the percentage can be computed. If there are no
            // references, the loop never runs and nothing is divided by zero.
            var parameterCount = ((Devices.DeviceService)this.DeviceService).Device.ParameterInstanceRefs.Count;

            var parameterIndex = 0;

            foreach (var parameterInstanceRef in ((Devices.DeviceService)this.DeviceService).Device.ParameterInstanceRefs)
            {
                this.CancellationToken.ThrowIfCancellationRequested();

                // Integer percentage taken from the zero-based index, so rows report from 0 up to
                // just under 100, with 100 sent on completion. For example, index 3 of 8 gives
                // 3*100/8 = 37.
                percentProgress = parameterIndex * 100 / parameterCount;

                var parameterRef = parameterInstanceRef.ParameterRef;

                var parameter = parameterRef.Parameter;

                this.ReportProgressChanged(ProgressMessages.ExportParameter, new object[] { parameterRef.Id }, InformationLevel.Default, 0, percentProgress, false);

                write(parameterIndex, true);

                // A negative result means no offset settings entry covers this index, and the
                // Offsets column then shows "---".
                var offsetSettingsIndex = this.GetOffsetSettingsIndex(parameterIndex);

                if (offsetSettingsIndex >= 0)
                {
                    var offsetSettings = this.OffsetSettings[offsetSettingsIndex];

                    BaseIndexType baseIndexType;

                    var relativeIndex = -1;

                    if (offsetSettings.CheckIsBlockRelative(parameterIndex))
                    {
                        baseIndexType = BaseIndexType.Block;

                        relativeIndex = offsetSettings.GetBlockRelativeOffset(parameterIndex);
                    }
                    else
                    {
                        baseIndexType = BaseIndexType.Object;

                        relativeIndex = offsetSettings.GetObjectRelativeOffset(parameterIndex);
                    }

                    // The Offsets column has the form entry-base:offset. For example, entry 2 with
                    // a block-relative offset of 5 gives "2-Block:5".
                    write(string.Format(CultureInfo.InvariantCulture, "{0}-{1}:{2}", offsetSettingsIndex, baseIndexType, relativeIndex), true);
                }
                else
                {
                    write("---", true);
                }

                write(parameterRef.Id, true);
                write(parameterRef.Name, true);
                write(parameterRef.Access, true);
                write(parameter.Text, true);

                var parameterValue = parameter.Value;

                write(parameterValue, true);
                // When the value is null, the column reports System.Object instead of a runtime
                // type.
                write((parameterValue?.GetType() ?? typeof(object)).FullName, true);
                write(parameter.ParameterType.GetType().FullName, true);

                var typeName = "";
                var enumerationList = "";

                // Only a type restriction fills the EnumerationName and EnumerationValues columns;
                // any other parameter type leaves both empty.
                if (parameter.ParameterType is Knx.Ets.Sdk.Product.ParameterTypeRestriction typeRestriction)
                {
                    typeName = typeRestriction.Name;
                    // Items are written as "Text" = value and joined with " / ", for example "Off"
                    // = 0 / "On" = 1. The embedded quotes make write quote the whole field.
                    enumerationList = string.Join(" / ", typeRestriction.Enumerations.OfType<Knx.Ets.Sdk.Product.TypeRestrictionEnumeration>().Select(x => "\"" + x.Text + "\" = " + Convert.ToString(x.Value, CultureInfo.InvariantCulture)));
                }

                write(typeName, true);
                write(enumerationList, false);
                writer.WriteLine();

                parameterIndex++;
            }

            // Pushes the buffered text into the stream, because the writer is never disposed.
            writer.Flush();

            this.ReportProgressChanged(ProgressMessages.ExecutionCompleted, null, InformationLevel.Default, 0, 100, true);
        }

        #endregion Methods

        /// <summary>
        /// Texts passed to progress reports, where ExportParameter takes the parameter reference id
        /// as its {0} argument.
        /// </summary>
        public static class ProgressMessages
        {
            public const string StartExecution = "Exporting parameters of the ETS device...";
            public const string ExportParameter = "Exporting parameter \"{0}\"...";
            public const string ExecutionCompleted = "Export has been completed.";
        }
    }
}
