using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation
{
    /// <summary>
    /// A specialized configuration exporter that does also transform the original exported data.
    /// </summary>
    /// <seealso cref="VelriBex.Ixmebex.ModbusConfigTool716.Processors.ConfigurationExporter" />
    public class ConfigurationExporter : Processors.ConfigurationExporter
    {
        #region Progress Messages

        /// <summary>
        /// This class contains the progress messages being used for progress indication of the export and import process.
        /// </summary>
        public static class ProgressMessages
        {
            #region Properties

            /// <summary>
            /// The message for the first progress event fired during the process of element mapping.
            /// </summary>
            public const string MapElements = "Mapping XML elements...";

            /// <summary>
            /// The message for the first progress event fired during the process of removal of unnecessary XML elements.
            /// </summary>
            public const string RemoveUnnessaryElements = "Removing unnessary XML elements...";

            /// <summary>
            /// The message for the first progress event fired during the transformation process of the export.
            /// </summary>
            public const string StartTransform = "Transforming export...";

            /// <summary>
            /// The message for the last progress event fired during the transformation process of the export.
            /// </summary>
            public const string TransformCompleted = "Transformation has been completed.";

            /// <summary>
            /// The message for the first progress event fired during the process of setter XML elements to arrays transformation.
            /// </summary>
            public const string TransformSetterElementsToArrays = "Transforming setter XML elements to arrays...";

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// A mapping definition that is in used for element name and value transformation.
        /// </summary>
        public Mapping Mapping { get; private set; }

        /// <summary>
        /// Gets the XPath selectors for removing the non-element values unnessary elements.
        /// </summary>
        protected virtual string[] RemoveUnnessaryElementsXPathSelectors => null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationExporter"/> class.
        /// </summary>
        /// <param name="deviceService">The service which serves for readout of element values.</param>
        /// <param name="stream">The <see cref="System.IO.Stream"/> to write all export data into.</param>
        /// <param name="offsetSettings">The collection of offset settings that determines which element values are going to be read.</param>
        /// <param name="mapping">A mapping definition that is in used for element name and value transformation.</param>
        /// <param name="cancellationToken">A token that can be used for exit of a process task, e.g. because the user requested it.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="deviceService"/> is null (Nothing in Visual Basic).</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stream"/> is null (Nothing in Visual Basic).</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="offsetSettings"/> is null (Nothing in Visual Basic).</exception>
        public ConfigurationExporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default)
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {
            Mapping = mapping;
        }

        /// <summary>
        /// Starts the main process task.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">This process task has been cancelled before it was completed.</exception>
        public override void Execute()
        {
            // The export reading uses 0 to 95 percent of progress, leaving 95 to 100 for the
            // transformation reported in Transform.
            ProgressPercentageRange = new int[] { 0, 95 };
            base.Execute();
        }

        /// <summary>
        /// Maps the element names and values of the exported XML document.
        /// </summary>
        /// <param name="exportDocument">The <see cref="System.Xml.XmlDocument"/> to which the element names and values shall be mapped.</param>
        protected virtual void MapElements(XmlDocument exportDocument)
        {
            if (Mapping == null)
            {
                return;
            }

            ReportProgressChanged(ProgressMessages.MapElements, null, InformationLevel.Default, 1, flushMessage: true);

            BaseIndexType? baseIndexType = null;
            int? offsetSettingsIndex = null;

            // The node list is copied first because mapping renames, moves and removes elements,
            // which would disturb iterating the live selection.
            foreach (XmlElement exportElement in exportDocument.DocumentElement.SelectNodes(Processor.XPathSelectors.AllSettersIndexesAndRelativeOffsets).OfType<XmlElement>().ToList())
            {
                if (exportElement.Name == "set")
                {
                    // A set with offsetSettingsIndex starts a new group and resets the base index
                    // type; later sets without it keep that index and only change the type, so the
                    // selection must list the index set first.
                    if (exportElement.HasAttribute("offsetSettingsIndex"))
                    {
                        offsetSettingsIndex = exportElement.GetAttributeValue<int>("offsetSettingsIndex");
                        baseIndexType = null;
                    }
                    else
                    {
                        baseIndexType = exportElement.GetAttributeValue<BaseIndexType>("baseIndexType");
                    }

                    // GetSetter returns null for an unknown key and MapSetterElement then throws
                    // ArgumentNullException, so every set in the export needs a mapping rule.
                    MapSetterElement(exportElement, Mapping.GetSetter(offsetSettingsIndex.Value, baseIndexType));
                }
                else
                {
                    Mapping.Value valueMapping = null;

                    if (exportElement.HasAttribute("index"))
                    {
                        valueMapping = Mapping.GetValue(exportElement.GetAttributeValue<int>("index"));
                    }
                    else
                    {
                        // Elements without an index rely on the index and type from the preceding
                        // set elements; without one, .Value throws InvalidOperationException.
                        valueMapping = Mapping.GetValue(
                            offsetSettingsIndex.Value,
                            baseIndexType.Value,
                            exportElement.GetAttributeValue<int>("relativeOffset"));
                    }

                    MapValueElement(exportElement, valueMapping);
                }
            }
        }

        /// <summary>
        /// Maps an element of a setter parameter.
        /// </summary>
        /// <param name="element">The element to be mapped.</param>
        /// <param name="setterMapping">The mapping rules to use for the element.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="setterMapping"/> is null (Nothing in Visual Basic).</exception>
        protected virtual void MapSetterElement(XmlElement element, Mapping.Setter setterMapping)
        {
            ArgumentChecker.CheckNull(setterMapping, nameof(setterMapping));

            // The set element is moved up MoveUpwardCount ancestors and placed before that
            // ancestor, so it is a child of the new ancestor's parent before that parent is
            // renamed; a missing MoveUpwardCount makes .Value throw.
            if (element.HasAttribute("offsetSettingsIndex"))
            {
                var oldParent = element;
                for (var i = 0; i < setterMapping.MoveUpwardCount.Value; i++)
                {
                    oldParent = (XmlElement)oldParent.ParentNode;
                }

                oldParent.ParentNode.InsertBefore(element, oldParent);
            }

            element.RemoveAttribute("baseIndexType");
            ((XmlElement)element.ParentNode).Rename(setterMapping.MappedElementName);
            // The index set has served its purpose after renaming its parent and is removed; other
            // sets become an "index" element.
            if (element.HasAttribute("offsetSettingsIndex"))
            {
                element.ParentNode.RemoveChild(element);
            }
            else
            {
                element = element.Rename("index");
                element.RenameAttribute("baseIndex", "value");
                // The base index is stored one higher, e.g. a base index of 0 is written as value
                // 1.
                element.SetAttributeValue("value", element.GetAttributeValue<int>("value") + 1);
            }
        }

        /// <summary>
        /// Maps an element of a setter value.
        /// </summary>
        /// <param name="element">The element to be mapped.</param>
        /// <param name="valueMapping">The mapping rules to use for the element.</param>
        protected virtual void MapValueElement(XmlElement element, Mapping.Value valueMapping)
        {
            // Elements with no rule are left unchanged under their original name.
            if (valueMapping == null)
            {
                return;
            }

            element.RemoveAttribute("index");
            element.RemoveAttribute("relativeOffset");
            // Rename returns the element that replaces the old one, so later changes must go
            // through the returned element.
            element = element.Rename(valueMapping.MappedElementName);
            if (valueMapping.ReferencedEnumeration != null)
            {
                var enumerationItem = valueMapping.ReferencedEnumeration.GetItem(element.GetAttributeValue<uint>("value"));
                // Values without a matching enumeration item keep their numeric value.
                if (enumerationItem != null)
                {
                    element.SetAttributeValue("value", enumerationItem.MappedValue);
                }
            }
        }

        /// <summary>
        /// Removes unnessary elements from the exported XML document.
        /// </summary>
        /// <param name="exportDocument">The <see cref="System.Xml.XmlDocument"/> where the unnessary elements shall be removed.</param>
        protected virtual void RemoveUnnessaryElements(XmlDocument exportDocument)
        {
            if (RemoveUnnessaryElementsXPathSelectors == null
                || RemoveUnnessaryElementsXPathSelectors.Length == 0)
            {
                return;
            }

            ReportProgressChanged(ProgressMessages.RemoveUnnessaryElements, null, InformationLevel.Default, 1, flushMessage: true);

            foreach (var selector in RemoveUnnessaryElementsXPathSelectors)
            {
                // The selection is copied before removal so removing nodes does not change the
                // list being iterated.
                foreach (XmlElement unnessaryElement in exportDocument.DocumentElement.SelectNodes(selector).OfType<XmlElement>().ToList())
                {
                    unnessaryElement.ParentNode.RemoveChild(unnessaryElement);
                }
            }
        }

        /// <summary>
        /// Transforms the setter elements of the exported XML document that have array names into arrays of setter elements.
        /// </summary>
        /// <param name="exportDocument">The <see cref="System.Xml.XmlDocument"/> where the setter elements shall be transformed.</param>
        protected virtual void TransformSetterElementsToArrays(XmlDocument exportDocument)
        {
            if (Mapping == null)
            {
                return;
            }

            ReportProgressChanged(ProgressMessages.TransformSetterElementsToArrays, null, InformationLevel.Default, 1, flushMessage: true);

            foreach (var mapping in Mapping.GetSettersWithArrayNames())
            {
                XmlElement oldParent = null;
                XmlElement newParent = null;
                foreach (XmlElement setterElement in exportDocument.DocumentElement.SelectNodes(
                    String.Format(
                        CultureInfo.InvariantCulture,
                        Processor.XPathSelectors.AllElementsWithName,
                        mapping.MappedElementName)).OfType<XmlElement>().ToList())
                {
                    // Consecutive elements under the same parent share one array element; a change
                    // of parent starts a new array.
                    if (setterElement.ParentNode != oldParent)
                    {
                        newParent = null;
                    }

                    oldParent = (XmlElement)setterElement.ParentNode;

                    if (newParent == null)
                    {
                        // If the parent already carries the array name it is reused instead of
                        // nesting another array inside it.
                        if (setterElement.ParentNode.Name == mapping.ArrayName)
                        {
                            newParent = (XmlElement)setterElement.ParentNode;
                        }
                        else
                        {
                            newParent = exportDocument.CreateElement(mapping.ArrayName);
                            setterElement.ParentNode.InsertBefore(newParent, setterElement);
                        }
                    }

                    newParent.AppendChild(setterElement);

                    // Items are renamed to "__array_item" after being moved, which also keeps them
                    // from matching the selector of later setters with the same mapped name.
                    setterElement.Rename(Common.ElementNames.ArrayItem);
                }
            }
        }

        /// <summary>
        /// Transforms the specified exported XML document to the end format of the XML document.
        /// </summary>
        /// <param name="exportDocument">The <see cref="System.Xml.XmlDocument"/> where the element names and values shall be mapped and removed from.</param>
        protected override void Save(XmlDocument exportDocument)
        {
            // The document is transformed before it is written, so the saved output is always the
            // mapped form.
            Transform(exportDocument);
            base.Save(exportDocument);
        }

        /// <summary>
        /// Transforms the specified exported XML document to the end format of the XML document.
        /// </summary>
        /// <param name="exportDocument">The <see cref="System.Xml.XmlDocument"/> where the element names and values shall be mapped and removed from.</param>
        protected virtual void Transform(XmlDocument exportDocument)
        {
            ProgressPercentageRange = new int[] { 95, 100 };
            ReportProgressChanged(ProgressMessages.StartTransform, null, InformationLevel.Default, 0, 0, flushMessage: true);

            // The order matters: elements are mapped before removal selectors run, and arrays are
            // built only after both, since they search by mapped element names.
            MapElements(exportDocument);
            RemoveUnnessaryElements(exportDocument);
            TransformSetterElementsToArrays(exportDocument);

            ReportProgressChanged(ProgressMessages.TransformCompleted, null, InformationLevel.Default, 0, 100, flushMessage: true);
        }

        #endregion
    }
}
