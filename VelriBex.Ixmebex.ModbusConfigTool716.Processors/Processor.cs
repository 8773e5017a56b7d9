using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.EventArgs;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Processes a device configuration.
    /// </summary>
    public abstract class Processor
        : IDisposable
    {
        private int progressPercentage;

        /// <summary>
        /// Occurs when the progress has been changed.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// The stream buffer size.
        /// </summary>
        public const int DefaultBufferSize = 4096;
        /// <summary>
        /// The tab size.
        /// </summary>
        protected const int TabSize = 4;

        /* PUBLIC */

        /// <summary>
        /// Gets the device service.
        /// </summary>
        public IDeviceService DeviceService
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the offset settings.
        /// </summary>
        /// <value>
        /// The offset settings.
        /// </value>
        public ReadOnlyCollection<OffsetSettings> OffsetSettings
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets a stream of the import or export.
        /// </summary>
        public System.IO.Stream Stream
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        protected CancellationToken CancellationToken
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets or sets the progress percentage range.
        /// </summary>
        protected virtual int[] ProgressPercentageRange
        {
            get;
            set;
        }

        /* CONSTRUCTORS - DESTRUCTORS */

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        protected Processor(IDeviceService deviceService, System.IO.Stream stream, OffsetSettings[] offsetSettings, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null offsetSettings is allowed, but the device service and the stream are
            // required.
            ArgumentChecker.CheckNull(deviceService, "deviceService");
            ArgumentChecker.CheckNull(stream, "stream");

            DeviceService = deviceService;
            Stream = stream;
            CancellationToken = cancellationToken;

            // Device read events are forwarded as progress messages. The handlers stay attached to
            // the device service until the processor is disposed.
            DeviceService.BeforeReadParameters += DeviceServiceBeforeReadParametersEventHandler;
            DeviceService.AfterReadParameters += DeviceServiceAfterReadParametersEventHandler;

            offsetSettings = offsetSettings ?? new OffsetSettings[] {};
            // Null entries are dropped, so positions in OffsetSettings can differ from the array
            // passed in. Exported offsetSettingsIndex values refer to the filtered positions.
            offsetSettings = Array.FindAll(offsetSettings, x => x != null);

            this.OffsetSettings = new ReadOnlyCollection<OffsetSettings>(offsetSettings);
        }

        /* PUBLIC */

        /// <summary>
        /// Executes the logic.
        /// </summary>
        public abstract void Execute();

        /* PRIVATE - INTERNAL - PROTECTED */

        /// <summary>
        /// Called when the progress has been changed.
        /// </summary>
        /// <param name="arguments">The <see cref="VelriBex.Ixmebex.ModbusConfigTool716.Processors.EventArgs.ProgressChangedEventArgs"/> instance containing the event data.</param>
        [ExcludeFromCodeCoverage]
        protected virtual void OnProgressChanged(ProgressChangedEventArgs arguments)
        {
            var progressChanged = ProgressChanged;
            if (progressChanged != null)
            {
                progressChanged(this, arguments);
            }
        }
        /// <summary>
        /// Gets the offset settings index for the specified parameter index.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <returns></returns>
        protected int GetOffsetSettingsIndex(int parameterIndex)
        {
            // The first range that contains the index wins, so ranges that overlap resolve to the
            // earlier entry. The result is -1 when no range matches.
            for (var index = 0; index < this.OffsetSettings.Count; index++)
            {
                if (parameterIndex >= this.OffsetSettings[index].MinimumParameterIndex && parameterIndex <= this.OffsetSettings[index].MaximumParameterIndex)
                {
                    return index;
                }
            }

            return -1;
        }
        /// <summary>
        /// Gets the parameter with the specified index.
        /// </summary>
        protected Parameter GetParameter(int index)
        {
            var parameter = DeviceService.GetParameter(index);
            if (parameter == null)
            {
                ReportProgressChanged(ProgressMessages.ParameterWithIndexNotFound, new object[] {index}, InformationLevel.Warning);
            }

            return parameter;
        }
        /// <summary>
        /// Gets the parameter with the specified reference identifier.
        /// </summary>
        protected Parameter GetParameter(string referenceId)
        {
            var parameter = DeviceService.GetParameter(referenceId);
            if (parameter == null)
            {
                ReportProgressChanged(ProgressMessages.ParameterWithReferenceIdNotFound, new object[] { referenceId }, InformationLevel.Warning);
            }

            return parameter;
        }
        /// <summary>
        /// Reports the progress changed.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="messageArguments">The message arguments.</param>
        /// <param name="informationLevel">The information level.</param>
        /// <param name="indention">The indention.</param>
        protected void ReportProgressChanged(string message, object[] messageArguments = null, InformationLevel informationLevel = InformationLevel.Default, int indention = 0, int? progressPercentage = null, bool flushMessage = false)
        {
            if (progressPercentage != null)
            {
                // The last percentage is kept, so messages without a percentage repeat the
                // previous value.
                this.progressPercentage = progressPercentage.Value;

                if (ProgressPercentageRange != null && ProgressPercentageRange.Length == 2)
                {
                    // This maps 0 to 100 into the configured range. For example, with a range of
                    // [10, 50], 50 becomes 10 + 0.5 * 40 = 30. The mapping applies only when the
                    // range has exactly two entries.
                    this.progressPercentage = (int)Math.Round((((double)this.progressPercentage / 100.0) * (ProgressPercentageRange[1] - ProgressPercentageRange[0])) + ProgressPercentageRange[0]);
                }
            }

            messageArguments = messageArguments ?? new object[] { };
            // Every message goes through string.Format, even with no arguments, so a literal brace
            // in a message must be doubled.
            message = string.Format(CultureInfo.InvariantCulture, message, messageArguments);
            // Indentation is TabSize spaces per level. For example, depth 2 prefixes 8 spaces.
            OnProgressChanged(new ProgressChangedEventArgs(new string(' ', indention * TabSize) + message, informationLevel, this.progressPercentage, flushMessage));
        }

        private void DeviceServiceAfterReadParametersEventHandler(object sender, System.EventArgs e)
        {
            ReportProgressChanged(ProgressMessages.AfterReadParameters, flushMessage: true);
        }

        private void DeviceServiceBeforeReadParametersEventHandler(object sender, System.EventArgs e)
        {
            ReportProgressChanged(ProgressMessages.BeforeReadParameters, flushMessage: true);
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance by calling <see cref="Processor.Dispose(bool)" />.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // The processor owns the stream and closes it on disposal, so callers must not use
                // the stream after disposing.
                Stream.Dispose();
                DeviceService.BeforeReadParameters -= DeviceServiceBeforeReadParametersEventHandler;
                DeviceService.AfterReadParameters -= DeviceServiceAfterReadParametersEventHandler;
            }
        }
        #endregion

        #region Nested type: AttributeNames

        /// <summary>
        /// Contains attribute names.
        /// </summary>
        public static class AttributeNames
        {
            /// <summary>
            /// The base index attribute name.
            /// </summary>
            public const string BaseIndex = "baseIndex";
            /// <summary>
            /// The base index type attribute name.
            /// </summary>
            public const string BaseIndexType = "baseIndexType";
            /// <summary>
            /// The index attribute name.
            /// </summary>
            public const string Index = "index";
            /// <summary>
            /// The offset settings index attribute name.
            /// </summary>
            public const string OffsetSettingsIndex = "offsetSettingsIndex";
            /// <summary>
            /// The relative offset attribute name.
            /// </summary>
            public const string RelativeOffset = "relativeOffset";
            /// <summary>
            /// The value attribute name.
            /// </summary>
            public const string Value = "value";
        }
        #endregion

        #region Nested type: ElementNames

        /// <summary>
        /// Contains element names.
        /// </summary>
        public static class ElementNames
        {
            /// <summary>
            /// The device type element name.
            /// </summary>
            public const string DeviceType = "device_type";
            /// <summary>
            /// The header element name.
            /// </summary>
            public const string Header = "header";
            /// <summary>
            /// The index element name.
            /// </summary>
            public const string Index = "index";
            /// <summary>
            /// The manufacturer element name.
            /// </summary>
            public const string Manufacturer = "manufacturer";
            /// <summary>
            /// The root element name.
            /// </summary>
            public const string Root = "parameters";
            /// <summary>
            /// The setter element name.
            /// </summary>
            public const string Setter = "set";
            /// <summary>
            /// The version element name.
            /// </summary>
            public const string Version = "version";
        }
        #endregion

        #region Nested type: ProgressMessages

        /// <summary>
        /// Contains progress messages.
        /// </summary>
        public static class ProgressMessages
        {
            /// <summary>
            /// The after read parameters progress message.
            /// </summary>
            public const string AfterReadParameters = "Parameters have been read.";
            /// <summary>
            /// The before read parameters progress message.
            /// </summary>
            public const string BeforeReadParameters = "Reading parameters...";
            /// <summary>
            /// The parameter with index not found message.
            /// </summary>
            public const string ParameterWithIndexNotFound = "Parameter {0} not found.";
            /// <summary>
            /// The parameter with reference identifier not found message.
            /// </summary>
            public const string ParameterWithReferenceIdNotFound = "Parameter \"{0}\" not found.";
        }
        #endregion
        #region Nested type: XPathSelectors

        /// <summary>
        /// Contains xml path selectors for specific elements.
        /// </summary>
        protected static class XPathSelectors
        {
            /// <summary>
            /// The common select expression to retrieve all elements with the specified name.
            /// </summary>
            public const string AllElementsWithName = "//{0}";
            /// <summary>
            /// Gets the xml path selector to retrieve all settings, indexed parameters and relative offsets.
            /// </summary>
            public static string AllSettersIndexesAndRelativeOffsets
            {
                get
                {
                    // Selects setters plus any element with an index or relativeOffset attribute,
                    // at any depth. Header elements have only value and are therefore not
                    // selected.
                    return string.Format("//{1}|//*[@{0}]|//*[@{2}]", AttributeNames.Index, ElementNames.Setter, AttributeNames.RelativeOffset);
                }
            }
        }
        #endregion
    }
}
