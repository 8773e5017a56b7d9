/*
 * Exports the device's current configuration as a nested XML document and writes it to the
 * processor's stream. Execute walks the channels and channel-independent blocks of the dynamic
 * configuration, creating folder elements for channels, parameter blocks and text separators. For
 * each parameter reference it emits the device value of every active read-write parameter.
 * Selectors are resolved against the live device value, so only the branches that match are
 * exported. A parameter's position is written either as an absolute index or as a relative offset.
 * Relative offsets are preceded by "set" elements, which are emitted only when the offset settings
 * index, base index type or base index differs from the one held in the fields shared across the
 * whole run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Contains the logic to export a device configuration to a file.
    /// </summary>
    public class ConfigurationExporter
        : Processor
    {
        /// <summary>
        /// The last offset settings index, base index type and base index written as set elements.
        /// They persist across every AddParameter call of one export, so a setter is written only
        /// when a value differs from the previous mapped parameter in document order. They start as
        /// null, so the first parameter inside an offset settings range always gets both setters.
        /// </summary>
        private int? currentBaseIndex;
        private BaseIndexType? currentBaseIndexType;
        private int? currentOffsetSettingsIndex;
        /// <summary>
        /// Compared against the lowercased Name attribute of each parameter block, so entries must
        /// be lowercase; matching blocks get no folder and no parameters.
        /// </summary>
        private static string[] ParameterBlockElementExcludeList = new []
        {
            "device_description"                
        };

        /// <summary>
        /// <see cref="Processor(IDeviceService, System.IO.Stream, OffsetSettings[], CancellationToken)"/>
        /// </summary>
        public ConfigurationExporter(
            IDeviceService deviceService, 
            System.IO.Stream stream,
            OffsetSettings[] offsetSettings,
            CancellationToken cancellationToken = new CancellationToken())
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {

        }

        /// <summary>
        /// <see cref="Processor.Execute"/>
        /// </summary>
        public override void Execute()
        {
            // Checked before the device is queried, so a token cancelled in advance does no work
            // and writes nothing.
            CancellationToken.ThrowIfCancellationRequested();
            var exportDocument = new XmlDocument();
            // Only the direct children of this document's root element drive the export (see
            // XPathSelectors).
            var dynamicConfiguration = DeviceService.GetDynamicConfiguration();
            ReportProgressChanged(ProgressMessages.StartExecution, progressPercentage: 0, flushMessage: true);

            // WebName of UTF-8 is "utf-8", so the declaration states the encoding that
            // XmlDocument.Save uses for the stream.
            exportDocument.AppendChild(exportDocument.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null));
            var folderElement = (XmlElement)exportDocument.AppendChild(exportDocument.CreateElement(ElementNames.Root));

            // Created before the loop so the header is the first child of the root, ahead of every
            // channel folder.
            CreateHeader(exportDocument);

            var progress = 0;
            var index = 0;
            // Progress denominator: counts parameter blocks under channels and independent blocks,
            // excluded ones included. The loop reaches the division only for such blocks, so the
            // value is at least 1 there.
            var maximumProgress = dynamicConfiguration.DocumentElement.SelectNodes(DynamicConfiguration.XPathSelectors.AllParameterBlocks).Count;
            foreach (XmlElement channelOrChannelIndependentBlockElement in dynamicConfiguration.DocumentElement.SelectNodes(DynamicConfiguration.XPathSelectors.AllChannels))
            {
                // The previous iteration replaced folderElement with its channel folder, so it is
                // reset to the root before each channel.
                folderElement = exportDocument.DocumentElement;

                // Parameter blocks of the channel-independent block sit directly under the root,
                // while each channel gets a folder named after its Text attribute in snake case.
                if (channelOrChannelIndependentBlockElement.Name != DynamicConfiguration.ElementNames.ChannelIndependentBlock)
                {
                    folderElement = (XmlElement)folderElement.AppendChild(exportDocument.CreateElement(channelOrChannelIndependentBlockElement.GetAttributeValue(DynamicConfiguration.AttributeNames.Text).ConvertToSnakeCase()));
                }

                foreach (XmlElement parameterBlockElement in channelOrChannelIndependentBlockElement.ChildNodes)
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    // Other child elements are skipped without advancing the progress index.
                    if (parameterBlockElement.Name != DynamicConfiguration.ElementNames.ParameterBlock)
                    {
                        continue;
                    }

                    // Computed before the increment, so each block reports the share of blocks
                    // before it. With 4 blocks this gives 0, 25, 50 and 75, and 100 is reported
                    // only after saving.
                    progress = (index * 100) / maximumProgress;
                    ++index;

                    var name = parameterBlockElement.GetAttributeValue(DynamicConfiguration.AttributeNames.Name).ToLowerInvariant();

                    // Tested after the increment, so excluded blocks still advance progress and
                    // the last percentage stays consistent with maximumProgress.
                    if (ParameterBlockElementExcludeList.Contains(name) == true)
                    {
                        continue;
                    }

                    ReportProgressChanged(ProgressMessages.ExportParameterBlock, new object[] { name }, progressPercentage: progress);

                    // The folder name comes from the Text attribute, while Name is used only for
                    // exclusion and the progress message.
                    var parameterBlockFolderElement = (XmlElement)folderElement.AppendChild(exportDocument.CreateElement(parameterBlockElement.GetAttributeValue(DynamicConfiguration.AttributeNames.Text).ConvertToSnakeCase()));

                    // Depth 1 indents the block's parameter messages one tab (4 spaces) under the
                    // block message; nested conditions add more.
                    ProcessChildElements(parameterBlockElement, parameterBlockFolderElement, 1);
                }
            }

            // Nothing is written to the stream until every channel is processed, so cancellation
            // or a failure during the walk leaves the stream untouched by this method.
            Save(exportDocument);

            ReportProgressChanged(ProgressMessages.ExecutionCompleted, progressPercentage: 100, flushMessage: true);
        }

        /// <summary>
        /// Saves the specified exportDocument.
        /// </summary>
        /// <param name="exportDocument">The export document.</param>
        protected virtual void Save(XmlDocument exportDocument)
        {
            ReportProgressChanged(ProgressMessages.Save, flushMessage: true);
            // The stream belongs to the processor and is disposed by Processor.Dispose, not here.
            exportDocument.Save(Stream);
        }

        /// <summary>
        /// Resolves the reference's RefId to a device parameter and appends an element named after
        /// the parameter, carrying its value and position. Missing parameters are reported as
        /// warnings by GetParameter and skipped, as are parameters that are not ReadWrite or are
        /// inactive. Any setter elements needed for the position are appended to the same folder
        /// before the parameter element.
        /// </summary>
        private void AddParameter(XmlElement parameterReferenceElement, XmlElement folderElement, int depth)
        {
            var referenceId = parameterReferenceElement.GetAttributeValue(DynamicConfiguration.AttributeNames.ReferenceId);
            this.ReportProgressChanged(ProgressMessages.ExportParameter, new object[] { referenceId }, indention: depth);

            var parameter = GetParameter(referenceId);
            if (parameter == null || parameter.AccessType != AccessType.ReadWrite || this.DeviceService.GetParameterIsActive(parameter) == false)
            {
                // Some parameters are "read only" e.g. LastErrorCode. or "hidden" e.g. Ethernet IP
                return;
            }

            OffsetSettings offsetSettings = null;
            var value = this.DeviceService.GetParameterValue(parameter);
            var parameterElement = folderElement.OwnerDocument.CreateElement(parameter.Name);
            // A null value leaves out the value attribute, and the importer then passes null back
            // to SetParameterValue.
            if (value != null)
            {
                parameterElement.SetAttributeValue(AttributeNames.Value, value);
            }

            // The first offset settings whose [minimum..maximum] range holds the index wins; -1
            // means no range matches.
            var offsetSettingsIndex = GetOffsetSettingsIndex(parameter.Index);
            if (offsetSettingsIndex >= 0)
            {
                offsetSettings = OffsetSettings[offsetSettingsIndex];

                // Written only on a change. Because it is appended before the parameter element,
                // the importer, which reads in document order, applies it first.
                if (this.currentOffsetSettingsIndex != offsetSettingsIndex)
                {
                    this.currentOffsetSettingsIndex = offsetSettingsIndex;

                    var setterElement = (XmlElement)folderElement.AppendChild(folderElement.OwnerDocument.CreateElement(ElementNames.Setter));
                    setterElement.SetAttributeValue(AttributeNames.OffsetSettingsIndex, this.currentOffsetSettingsIndex.Value);
                }

                BaseIndexType baseIndexType;
                var baseIndex = -1;
                // Example with settings (min 24, max 54373, 217 parameters per object, 10 objects
                // per block, 4 block parameters), whole block 2174. Index 26 gives offset 2, which
                // is below 4, so it is block relative with block 0 and offset 2. Index 30 gives
                // offset 6, so it is object relative: (6-4)/217 + 0 = object 0, offset 2.
                if (offsetSettings.CheckIsBlockRelative(parameter.Index) == true)
                {
                    baseIndexType = BaseIndexType.Block;
                    baseIndex = offsetSettings.GetBlockIndex(parameter.Index);
                }
                else
                {
                    baseIndexType = BaseIndexType.Object;
                    baseIndex = offsetSettings.GetObjectIndex(parameter.Index);
                }

                // One setter carries both attributes and is written when either value changes, so
                // the importer always reads type and base together.
                if (baseIndexType != this.currentBaseIndexType || baseIndex != this.currentBaseIndex)
                {
                    this.currentBaseIndexType = baseIndexType;
                    this.currentBaseIndex = baseIndex;

                    var setterElement = (XmlElement)folderElement.AppendChild(folderElement.OwnerDocument.CreateElement(ElementNames.Setter));
                    setterElement.SetAttributeValue(AttributeNames.BaseIndexType, this.currentBaseIndexType.Value);
                    setterElement.SetAttributeValue(AttributeNames.BaseIndex, this.currentBaseIndex.Value);
                }

                // At this point currentBaseIndexType equals baseIndexType, since it was either
                // just assigned or already equal.
                if (this.currentBaseIndexType == BaseIndexType.Block)
                {
                    parameterElement.SetAttributeValue(AttributeNames.RelativeOffset, offsetSettings.GetBlockRelativeOffset(parameter.Index));
                }
                else
                {
                    parameterElement.SetAttributeValue(AttributeNames.RelativeOffset, offsetSettings.GetObjectRelativeOffset(parameter.Index));
                }
            }
            else
            {
                // Absolute indexes need no setter, and the tracked offset state is left unchanged,
                // so a later parameter with the same base does not repeat its setters.
                parameterElement.SetAttributeValue(AttributeNames.Index, parameter.Index);
            }

            // Appended last so any setter created above precedes the parameter in the folder.
            folderElement.AppendChild(parameterElement);
        }

        /// <summary>
        /// Adds a header under the root with one child element per information item, each holding
        /// its text in a value attribute.
        /// </summary>
        private void CreateHeader(XmlDocument exportDocument)
        {
            var headerElement = (XmlElement)exportDocument.DocumentElement.AppendChild(exportDocument.CreateElement(ElementNames.Header));

            // A flat list of element name and value pairs, which the loop reads two at a time, so
            // its length must stay even.
            var infoElements = new []
            {
                ElementNames.Version,
                "1.0.0",
                ElementNames.Manufacturer,
                "Example Devices Inc.",
                ElementNames.DeviceType,
                (DeviceService as DeviceService).Device.Product.ToString()
            };
            for (var index = 0; index < infoElements.Length; index += 2)
            {
                var element = (XmlElement)headerElement.AppendChild(exportDocument.CreateElement(infoElements[index]));
                element.SetAttribute(AttributeNames.Value, infoElements[index + 1]);
            }
        }

        /// <summary>
        /// Looks up the selector's ParamRefId parameter and compares its device value with the test
        /// of the selector's when child. Only when the test holds are that child's contents
        /// exported, into the current folder and one level deeper in the messages. A missing or
        /// inactive parameter skips the whole selector.
        /// </summary>
        private void EvaluateCondition(XmlElement selectorElement, XmlElement folderElement, int depth)
        {
            var parameterReferenceId = selectorElement.GetAttributeValue(DynamicConfiguration.AttributeNames.ParameterReferenceId);
            this.ReportProgressChanged(ProgressMessages.EvaluateCondition, new object[] { parameterReferenceId }, indention: depth);

            var parameter = GetParameter(parameterReferenceId);
            if (parameter == null || this.DeviceService.GetParameterIsActive(parameter) == false)
            {
                return;
            }

            var conditionElement = (XmlElement)selectorElement.SelectSingleNode(DynamicConfiguration.ElementNames.Condition);
            var test = conditionElement.GetAttributeValue(DynamicConfiguration.AttributeNames.ConditionTest);
            ReportProgressChanged(ProgressMessages.ConditionTestRead, new object[] { test }, indention: depth);

            var testResult = false;
            // The device value is read as an unsigned 32-bit number using the invariant culture,
            // so every comparison below is unsigned.
            var parameterValue = Convert.ToUInt32(this.DeviceService.GetParameterValue(parameter), System.Globalization.CultureInfo.InvariantCulture);
            // Two-character operators are checked before their one-character prefixes so that ">=
            // 3" is not read as ">" followed by "= 3". Example: test ">= 3" with value 5 strips to
            // "3", and 5 >= 3 gives true.
            if (test.StartsWith(">="))
            {
                test = test.Remove(0, 2).Trim();
                testResult = parameterValue >= Convert.ToUInt32(test, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (test.StartsWith(">"))
            {
                test = test.Remove(0, 1).Trim();
                testResult = parameterValue > Convert.ToUInt32(test, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (test.StartsWith("<="))
            {
                test = test.Remove(0, 2).Trim();
                testResult = parameterValue <= Convert.ToUInt32(test, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (test.StartsWith("<"))
            {
                test = test.Remove(0, 1).Trim();
                testResult = parameterValue < Convert.ToUInt32(test, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (test.StartsWith("!="))
            {
                test = test.Remove(0, 2).Trim();
                testResult = parameterValue != Convert.ToUInt32(test, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Fallback form: an optional "=" followed by space-separated values, true if the
                // device value equals any of them. Example: "= 1 4 7" with value 4 becomes [1, 4,
                // 7], which contains 4, so the result is true.
                if (test.StartsWith("="))
                {
                    test = test.Remove(0, 1).Trim();
                }

                testResult = Array.ConvertAll(test.Split(' '), x => Convert.ToUInt32(x.Trim(), System.Globalization.CultureInfo.InvariantCulture)).Contains(parameterValue);
            }

            ReportProgressChanged(ProgressMessages.ConditionTestEvaluated, new object[] { parameterValue, testResult }, indention: depth);

            // A false test drops everything inside the when element, including nested selectors.
            if (testResult == false)
            {
                return;
            }

            // The current folder is passed on, so conditioned parameters sit beside their
            // unconditioned siblings rather than in a folder of their own.
            this.ProcessChildElements(conditionElement, folderElement, depth + 1);
        }

        /// <summary>
        /// Walks the children in order. Text separators switch the target folder, parameter
        /// references are exported, and selectors are evaluated, which recurses back into this
        /// method for their when contents.
        /// </summary>
        private void ProcessChildElements(XmlElement element, XmlElement folderElement, int depth)
        {
            // Keeps the folder passed in, so each separator folder is created as a sibling under
            // it and is never nested inside the previous separator's folder.
            var parentFolderElement = folderElement;
            foreach (XmlNode node in element.ChildNodes)
            {
                CancellationToken.ThrowIfCancellationRequested();

                if (node.NodeType == XmlNodeType.Element)
                {
                    var childElement = (XmlElement)node;
                    if (childElement.Name == DynamicConfiguration.ElementNames.ParameterSeparator)
                    {
                        // A separator with a non-empty UIHint falls through to the checks below,
                        // matches neither name and is ignored, leaving the folder unchanged.
                        if (childElement.HasAttribute(DynamicConfiguration.AttributeNames.UIHint) == false || string.IsNullOrEmpty(childElement.GetAttributeValue(DynamicConfiguration.AttributeNames.UIHint)) == true)
                        {
                            var separatorText = childElement.GetAttributeValue(DynamicConfiguration.AttributeNames.Text);
                            // A separator without text does not switch folders, so the following
                            // parameters stay in the current one.
                            if (string.IsNullOrEmpty(separatorText) == true)
                            {
                                continue;
                            }

                            // Later references and selectors at this level go into this folder
                            // until the next separator with text.
                            folderElement = (XmlElement)parentFolderElement.AppendChild(parentFolderElement.OwnerDocument.CreateElement(separatorText.ConvertToSnakeCase()));
                            continue;
                        }
                    }
                    if (childElement.Name == DynamicConfiguration.ElementNames.ParameterReference)
                    {
                        AddParameter(childElement, folderElement, depth);
                    }
                    else if (childElement.Name == DynamicConfiguration.ElementNames.Selector)
                    {
                        EvaluateCondition(childElement, folderElement, depth);
                    }
                }
            }
        }

        #region Nested type: DynamicConfiguration

        /// <summary>
        /// Contains the dynamic configuration specific elements and attributes.
        /// </summary>
        protected static class DynamicConfiguration
        {
            #region Nested type: AttributeNames

            /// <summary>
            /// Contains the dynamic configuration specific elements and attributes.
            /// </summary>
            public static class AttributeNames
            {
                /// <summary>
                /// The condition test attribute name.
                /// </summary>
                public const string ConditionTest = "test";
                /// <summary>
                /// The name attribute name.
                /// </summary>
                public const string Name = "Name";
                /// <summary>
                /// Commonly used to store the parameter reference in selectors.
                /// </summary>
                public const string ParameterReferenceId = "ParamRefId";
                /// <summary>
                /// Commonly used to store a reference to a specific parameter.
                /// </summary>
                public const string ReferenceId = "RefId";
                /// <summary>
                /// The text attribute name.
                /// </summary>
                public const string Text = "Text";
                /// <summary>
                /// The UI hint attribute name.
                /// </summary>
                public const string UIHint = "UIHint";
            }
            #endregion

            #region Nested type: ElementNames

            /// <summary>
            /// Contains the dynamic configuration specific elements.
            /// </summary>
            public static class ElementNames
            {
                /// <summary>
                /// The channel element name.
                /// </summary>
                public const string Channel = "Channel";
                /// <summary>
                /// The channel independent block element name.
                /// </summary>
                public const string ChannelIndependentBlock = "ChannelIndependentBlock";
                /// <summary>
                /// The condition element name.
                /// </summary>
                public const string Condition = "when";
                /// <summary>
                /// The parameter block element name.
                /// </summary>
                public const string ParameterBlock = "ParameterBlock";
                /// <summary>
                /// Holds a reference to a specific parameter.
                /// </summary>
                public const string ParameterReference = "ParameterRefRef";
                /// <summary>
                /// Separator for text blocks, also known as a "main section".
                /// </summary>
                public const string ParameterSeparator = "ParameterSeparator";
                /// <summary>
                /// Contains the conditionally handled elements.
                /// </summary>
                public const string Selector = "choose";
            }
            #endregion

            #region Nested type: XPathSelectors

            /// <summary>
            /// Contains xml path selectors for specific elements.
            /// </summary>
            public static class XPathSelectors
            {
                /// <summary>
                /// Gets the xml path selector to retrieve all channels including channel independent blocks, if any.
                /// </summary>
                public static string AllChannels
                {
                    get
                    {
                        // The union is evaluated relative to the document element, so it selects
                        // only its direct Channel and ChannelIndependentBlock children, in
                        // document order.
                        return string.Format("{0}|{1}", DynamicConfiguration.ElementNames.Channel, DynamicConfiguration.ElementNames.ChannelIndependentBlock);
                    }
                }
                /// <summary>
                /// Gets the xml path selector to retrieve all parameter blocks including those of all channels and channel independent blocks.
                /// </summary>
                public static string AllParameterBlocks
                {
                    // Selects the parameter blocks that are direct children of those elements and
                    // is used only as the progress denominator.
                    get { return string.Format("{0}/{1}|{2}/{1}", DynamicConfiguration.ElementNames.Channel, DynamicConfiguration.ElementNames.ParameterBlock, DynamicConfiguration.ElementNames.ChannelIndependentBlock); }
                }
            }
            #endregion
        }
        #endregion
    
        #region Nested type: ProgressMessages

        /// <summary>
        /// Contains progress messages.
        /// </summary>
        public static class ProgressMessages
        {
            /// <summary>
            /// The condition test evaluated progress messages.
            /// </summary>
            public const string ConditionTestEvaluated = "Condition test for value {0} evaluated to: {1}";
            /// <summary>
            /// The condition test read progress message.
            /// </summary>
            public const string ConditionTestRead = "Condition test is: \"{0}\"";
            /// <summary>
            /// The evaluate condition progress message.
            /// </summary>
            public const string EvaluateCondition = "Evaluating condition for parameter \"{0}\"...";
            /// <summary>
            /// The execution completed progress message.
            /// </summary>
            public const string ExecutionCompleted = "Export has been completed.";
            /// <summary>
            /// The export parameter progress message.
            /// </summary>
            public const string ExportParameter = "Exporting parameter \"{0}\"...";
            /// <summary>
            /// The export parameter block progress message.
            /// </summary>
            public const string ExportParameterBlock = "Exporting parameter block \"{0}\"...";
            /// <summary>
            /// The save progress message.
            /// </summary>
            public const string Save = "Saving device configuration...";
            /// <summary>
            /// The start execution progress message.
            /// </summary>
            public const string StartExecution = "Exporting device configuration...";
        }
        #endregion
    }
}
