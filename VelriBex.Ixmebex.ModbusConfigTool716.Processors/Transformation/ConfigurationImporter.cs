/*
 * Imports a configuration and, right after the base loads the XML, undoes the export-side
 * transformation using a property Mapping. Array items are first renamed back to their setter
 * element names. A single pass in document order then rebuilds the setter structure: it inserts
 * "set" elements that carry the offset settings index, base index type and zero-based base index,
 * and it resolves value elements to an index or relative offset and turns enumeration text back
 * into its item value. That pass keeps the current offset index, base index type and context
 * values as running state. With no mapping, both steps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation
{
    public class ConfigurationImporter : Processors.ConfigurationImporter
    {
        /// <summary>
        /// Gets the property mapping.
        /// </summary>
        public Mapping Mapping { get; private set; }

        public ConfigurationImporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, cancellationToken)
        {
            Mapping = mapping;
        }

        protected override string GetElementIdentifier(XmlElement element)
        {
            // Array items are identified by position, as "[n]", only when the element maps to a
            // setter whose ArrayName equals the parent's name; all other elements use the base
            // identifier.
            if (Mapping != null)
            {
                var parentElement = element.ParentNode as XmlElement;
                if (parentElement != null)
                {
                    var setterMapping = Mapping.GetSetter(element.Name, true);
                    if (setterMapping != null && setterMapping.ArrayName == parentElement.Name)
                    {
                        return $"[{parentElement.IndexOfByName(element, true)}]";
                    }
                }
            }

            return base.GetElementIdentifier(element);
        }
        
        protected override XmlDocument Load()
        {
            var document = base.Load();

            // Back-transforming inside Load means every caller of Load receives the document
            // already in setter form.
            TransformBack(document);

            return document;
        }

        protected virtual void MapElementsBack(XmlDocument importDocument)
        {
            if (Mapping == null)
            {
                return;
            }

            ReportProgressChanged(ProgressMessages.MapElementsBack, null, InformationLevel.Default, 1, null, true);

            // Both values carry over from earlier elements, so element order matters: a block or
            // object setter needs a preceding plain setter, and each "index" element needs both
            // values set.
            int? offsetSettingsIndex = null;
            BaseIndexType? baseIndexType = null;
            var values = new Dictionary<string, string>();
            
            // All elements are copied to an array first, so inserting "set" siblings and removing
            // "index" elements does not disturb the loop, and the inserted elements are never
            // visited.
            foreach (var node in importDocument.DocumentElement.SelectNodes(XPathSelectors.AllNodes).OfType<XmlNode>().ToArray())
            {
                if (node.NodeType == XmlNodeType.Element && node.ParentNode != importDocument)
                {
                    var element = (XmlElement)node;

                    // retrieve setter and transform value back

                    var setterMapping = Mapping.GetSetter(element.Name, true);
                    if (setterMapping != null)
                    {
                        if (setterMapping.BaseIndexType.HasValue)
                        {
                            // A block or object setter must use the same offset settings index as
                            // the last plain setter; before any plain setter the index is null, so
                            // this comparison throws.
                            if (offsetSettingsIndex != setterMapping.OffsetSettingsIndex)
                            {
                                throw new ExecuteException("The read offset settings index of the block/object is different from the current offset settings index.", GetElementPath(element));
                            }

                            baseIndexType = setterMapping.BaseIndexType;
                        }
                        else
                        {
                            // A plain setter starts a new offset context and marks it with <set
                            // offsetSettingsIndex="…"/> placed before it; it leaves the current
                            // base index type unchanged.
                            offsetSettingsIndex = setterMapping.OffsetSettingsIndex;

                            var setterElement = (XmlElement)element.ParentNode.InsertBefore(importDocument.CreateElement("set"), element);
                            setterElement.SetAttributeValue("offsetSettingsIndex", offsetSettingsIndex);
                        }
                    }
                    else if (element.Name == "index")
                    {
                        if (!offsetSettingsIndex.HasValue)
                        {
                            throw new ExecuteException("No offset settings index has been read.", GetElementPath(element));
                        }

                        if (!baseIndexType.HasValue)
                        {
                            throw new ExecuteException("No base index type has been read.", GetElementPath(element));
                        }

                        var setterElement = (XmlElement)element.ParentNode.InsertBefore(importDocument.CreateElement("set"), element);
                        setterElement.SetAttributeValue("baseIndexType", baseIndexType);
                        // The one-based "value" becomes a zero-based baseIndex, so value="1" gives
                        // baseIndex="0".
                        setterElement.SetAttributeValue("baseIndex", element.GetAttributeValue<int>("value") - 1);

                        // The "index" element is dropped once its data has moved onto the new
                        // "set" element.
                        element.ParentNode.RemoveChild(element);
                    }
                    else
                    {
                        if (element.HasAttribute("value"))
                        {
                            // Only elements listed as context names are remembered, keyed by name,
                            // so a later element with the same name replaces the earlier value.
                            if (Mapping.ContextElementNames.Contains(element.Name))
                            {
                                values[element.Name] = element.GetAttributeValue("value");
                            }
                        }

                        // The context-only lookup is tried first, and the lookup that also uses
                        // the current offset settings index is the fallback.
                        var valueMapping = Mapping.GetValue(element.Name, values) ?? Mapping.GetValue(element.Name, values, offsetSettingsIndex);
                        // Elements with no attributes are never given a value mapping, even when
                        // their name matches one.
                        if (element.Attributes.Count == 0)
                        {
                            valueMapping = null;
                        }

                        if (valueMapping != null)
                        {
                            // A mapping with an absolute index writes "index"; otherwise the
                            // relative offset is written instead.
                            if (valueMapping.Index.HasValue)
                            {
                                element.SetAttributeValue("index", valueMapping.Index.Value);
                            }
                            else
                            {
                                element.SetAttributeValue("relativeOffset", valueMapping.RelativeOffset.Value);
                            }

                            if (valueMapping.ReferencedEnumeration != null)
                            {
                                var value = element.GetAttribute("value");
                                var enumerationItem = valueMapping.ReferencedEnumeration.GetItem(value);
                                // Text with no matching enumeration item is left as it is.
                                if (enumerationItem != null)
                                {
                                    element.SetAttributeValue("value", enumerationItem.Value);
                                }
                            }

                            // Context values are cleared according to the mapping just applied.
                            Mapping.ClearContext(values, valueMapping);
                        }
                    }
                }
            }
        }

        protected virtual void TransformArraysBackToSetterElements(XmlDocument importDocument)
        {
            if (Mapping == null)
            {
                return;
            }

            ReportProgressChanged(ProgressMessages.TransformArraysBackToSetterElements, null, InformationLevel.Default, 1, null, true);

            // Every array-item element is renamed to the mapped element name of the setter named
            // after its parent; items whose parent has no setter keep their name.
            foreach (var element in importDocument.DocumentElement.SelectNodes(string.Format(CultureInfo.InvariantCulture, Processor.XPathSelectors.AllElementsWithName, Common.ElementNames.ArrayItem)).OfType<XmlElement>().ToList())
            {
                var setterMapping = Mapping.GetSetter(element.ParentNode.Name, false);
                if (setterMapping != null)
                {
                    element.Rename(setterMapping.MappedElementName);
                }
            }
        }

        protected virtual void TransformBack(XmlDocument importDocument)
        {
            // This step reports progress within 0–5 percent, and the range is then moved to 5–100
            // for whatever follows the load.
            ProgressPercentageRange = new[] { 0, 5 };
            ReportProgressChanged(ProgressMessages.StartTransformBack, null, InformationLevel.Default, 0, 0, true);

            // Arrays are renamed before the mapping pass so that pass looks up setters by the
            // renamed element names.
            TransformArraysBackToSetterElements(importDocument);
            MapElementsBack(importDocument);

            ReportProgressChanged(ProgressMessages.TransformBackCompleted, null, InformationLevel.Default, 0, 100, true);
            ProgressPercentageRange = new[] { 5, 100 };
        }

        public static class ProgressMessages
        {
            public const string MapElementsBack = "Mapping XML elements back...";
            public const string StartTransformBack = "Transforming import back...";
            public const string TransformArraysBackToSetterElements = "Transforming arrays back to setter XML elements...";
            public const string TransformBackCompleted = "Back transformation has been completed.";
        }

        protected static class XPathSelectors
        {
            /// <summary>
            /// Applied from the document element, this still selects every element in the document,
            /// the root included.
            /// </summary>
            public const string AllNodes = "//*";
        }
    }
}
