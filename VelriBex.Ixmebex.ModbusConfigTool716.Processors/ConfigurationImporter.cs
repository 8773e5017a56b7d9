/*
 * Reads a configuration document from the stream and writes its values to the device. Execute
 * visits set elements and parameter elements in document order. Setters update the offset settings
 * and base index state kept in local variables, and each parameter's absolute index is either read
 * directly or computed from that state and its relative offset. Parameters the device does not
 * know are skipped with a warning. Any other failure is rethrown as an ExecuteException that
 * carries the dotted path of the failing element, built by GetElementPath from
 * GetElementIdentifier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    using Exceptions;

    /// <summary>
    /// Contains the logic to import a device configuration from a file.
    /// </summary>
    public class ConfigurationImporter
        : Processor
    {
        /// <summary>
        /// <see cref="Processor(Devices.IDeviceService, System.IO.Stream, OffsetSettings[], CancellationToken)"/>
        /// </summary>
        public ConfigurationImporter(
            Devices.IDeviceService deviceService, 
            System.IO.Stream stream, 
            OffsetSettings[] offsetSettings, 
            CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {

        }

        /// <summary>
        /// <see cref="Processor.Execute"/>
        /// </summary>
        public override void Execute()
        {
            CancellationToken.ThrowIfCancellationRequested();
            ReportProgressChanged(ProgressMessages.StartExecution, progressPercentage: 0, flushMessage: true);

            // Load is virtual, and its result must have a document element, since the selection
            // below starts from it.
            var importDocument = this.Load();

            // This state is carried from element to element in document order and changed only by
            // set elements. It stays null until the first setter, so relative offsets before that
            // fail.
            BaseIndexType? currentBaseIndexType = null;
            int? currentBaseIndex = null;
            int? currentOffsetSettingsIndex = null;
            OffsetSettings currentOffsetSettings = null;

            var progress = 0;
            var index = 0;
            // XPath unions return nodes in document order, so setters precede the parameters they
            // govern, just as the exporter wrote them. Header items have only value attributes and
            // are not selected.
            var parameterNodes = importDocument.DocumentElement.SelectNodes(XPathSelectors.AllSettersIndexesAndRelativeOffsets);
            foreach (XmlElement currentElement in parameterNodes)
            {
                // Placed outside the try, so an OperationCanceledException propagates as is
                // instead of being wrapped at the catch below.
                CancellationToken.ThrowIfCancellationRequested();

                // Count is at least 1 whenever the loop body runs, and the first element reports
                // 0%.
                progress = (index * 100) / parameterNodes.Count;
                ++index;

                try
                {
                    if (currentElement.Name == ElementNames.Setter)
                    {
                        // Setup all required variables
                        if (currentElement.HasAttribute(AttributeNames.OffsetSettingsIndex) == true)
                        {
                            currentOffsetSettingsIndex = currentElement.GetAttributeValue<int>(AttributeNames.OffsetSettingsIndex);
                            // An index outside the collection throws, and the exception is wrapped
                            // with this setter's path.
                            currentOffsetSettings = this.OffsetSettings[currentOffsetSettingsIndex.Value];
                        }
                        else if (currentElement.HasAttribute(AttributeNames.BaseIndexType) == true)
                        {
                            currentBaseIndexType = currentElement.GetAttributeValue<BaseIndexType>(AttributeNames.BaseIndexType);
                            // The base index is read together with its type, so currentBaseIndex
                            // has a value whenever currentBaseIndexType does, which the .Value
                            // calls below rely on.
                            currentBaseIndex = currentElement.GetAttributeValue<int>(AttributeNames.BaseIndex);
                        }

                        continue;
                    }

                    var parameterIndex = -1;
                    // An index attribute takes precedence over relativeOffset and needs no setter
                    // state.
                    if (currentElement.HasAttribute(AttributeNames.Index) == true)
                    {
                        parameterIndex = currentElement.GetAttributeValue<int>(AttributeNames.Index);
                        ReportProgressChanged(ProgressMessages.ImportParameterWithIndex, new object[] { parameterIndex }, progressPercentage: progress);
                    }
                    else
                    {
                        // Indices are not used, handle relative offsets
                        if (currentOffsetSettings == null)
                        {
                            throw new InvalidOperationException("No offset settings have been set via <set offsetSettingsIndex=\"index\" />.");
                        }

                        if (currentBaseIndexType.HasValue == false)
                        {
                            throw new InvalidOperationException("No base index type has been set via <set baseIndexType=\"base-index-type\" />.");
                        }

                        var relativeOffset = currentElement.GetAttributeValue<int>(AttributeNames.RelativeOffset);

                        if (currentBaseIndexType == BaseIndexType.Block)
                        {
                            // Example with min 24 and a whole block of 2174: block base 0 with
                            // offset 2 gives 24 + 0 + 2 = 26, the index the exporter wrote as that
                            // pair.
                            parameterIndex = currentOffsetSettings.GetParameterIndexForBlock(currentBaseIndex.Value, relativeOffset);
                        }
                        else
                        {
                            // Example with min 24, 4 block parameters, 10 objects of 217: object 0
                            // with offset 2 gives block 0/10+1 = 1, so 24 + 4 + 0 + 2 = 30,
                            // matching the exporter.
                            parameterIndex = currentOffsetSettings.GetParameterIndexForObject(currentBaseIndex.Value, relativeOffset);
                        }

                        // Rejects base and offset combinations that land outside the selected
                        // settings' range before the device is touched.
                        if (parameterIndex < currentOffsetSettings.MinimumParameterIndex || parameterIndex > currentOffsetSettings.MaximumParameterIndex)
                        {
                            throw new InvalidOperationException(
                                string.Format("The calculated index {0} is ", parameterIndex)  
                                + "outside of the valid bounds for the current offset settings "
                                + string.Format("[{0}..{1}]. ", currentOffsetSettings.MinimumParameterIndex, currentOffsetSettings.MaximumParameterIndex) 
                                + "Please check the last block or object index.");
                        }

                        ReportProgressChanged(
                            ProgressMessages.ImportParameterWithBaseIndexAndRelativeOffset, 
                            new object[] { parameterIndex, currentOffsetSettingsIndex, currentBaseIndexType, currentBaseIndex, relativeOffset }, 
                            progressPercentage: progress);
                    }

                    // GetParameter reports an unknown index as a warning, and the import continues
                    // with the next element.
                    var parameter = GetParameter(parameterIndex);
                    if (parameter == null)
                    {
                        continue;
                    }

                    // Without a value attribute null is written, mirroring the exporter, which
                    // omits the attribute for null values.
                    object parameterValue = null;
                    if (currentElement.HasAttribute(AttributeNames.Value) == true)
                    {
                        parameterValue = currentElement.GetAttributeValue(AttributeNames.Value, parameter.Type);
                    }

                    this.DeviceService.SetParameterValue(parameter, parameterValue);
                }
                catch (Exception exception)
                {
                    // Wraps failures from setters, attribute conversion, index calculation and the
                    // device, together with the path of the element being processed.
                    throw new ExecuteException("An error occured while importing the configuration (see the current path/inner exception for more details).", GetElementPath(currentElement), exception);
                }
            }

            ReportProgressChanged(ProgressMessages.ExecutionCompleted, progressPercentage: 100, flushMessage: true);
        }

        /// <summary>
        /// Gets the element identifier.
        /// </summary>
        protected virtual string GetElementIdentifier(XmlElement element)
        {
            // Returns ".name", adding "[index]" when the parent yields an index above -1. The root
            // element, or an element the parent does not match, gets the plain form.
            var parent = element.ParentNode as XmlElement;
            if (parent != null)
            {
                var index = parent.IndexOfByName(element);
                if (index > -1)
                {
                    return string.Format(".{0}[{1}]", element.Name, index);
                }
            }

            return "." + element.Name;
        }

        /// <summary>
        /// Gets the element path.
        /// </summary>
        protected string GetElementPath(XmlElement element)
        {
            // Climbs while the parent is an XmlElement and stops after the root element, whose
            // parent is the XmlDocument.
            var elementPath = new List<string>();
            for (var currentElement = element; currentElement != null; currentElement = currentElement.ParentNode as XmlElement)
            {
                elementPath.Add(this.GetElementIdentifier(currentElement));
            }

            elementPath.Reverse();
            // The reversed list starts with the root element, which is skipped, and the leading
            // dot is trimmed. For the root itself the count is 0, so the result is an empty
            // string.
            return string.Join("", elementPath.ToArray(), 1, elementPath.Count - 1).TrimStart('.');
        }

        /// <summary>
        /// Loads the import document.
        /// </summary>
        /// <returns></returns>
        protected virtual XmlDocument Load()
        {
            ReportProgressChanged(ProgressMessages.Load, flushMessage: true);
            var result = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched while loading.
            result.XmlResolver = null;
            result.Load(Stream);
            return result;
        }

        #region Nested type: ProgressMessages

        /// <summary>
        /// Contains progress messages.
        /// </summary>
        public static class ProgressMessages
        {
            /// <summary>
            /// The execution completed progress message.
            /// </summary>
            public const string ExecutionCompleted = "Import has been completed.";
            /// <summary>
            /// The import parameter with base index and relative offset progress message.
            /// </summary>
            public const string ImportParameterWithBaseIndexAndRelativeOffset = "Importing parameter {0} (from {1}-{2}-{3}:{4})...";
            /// <summary>
            /// The import parameter with index progress message.
            /// </summary>
            public const string ImportParameterWithIndex = "Importing parameter {0}...";
            /// <summary>
            /// The load progress message.
            /// </summary>
            public const string Load = "Loading device configuration...";
            /// <summary>
            /// The start execution progress message.
            /// </summary>
            public const string StartExecution = "Importing device configuration...";
        }
        #endregion
    }
}
