/*
 * Exports the Modbus Gateway 716 configuration through the JSON exporter base, reshaping the XML
 * before the base code writes it out. While setters are mapped, the numbered slave children of
 * modbus_settings are gathered under one "slaves" element. Before the base removes unneeded
 * elements, every element whose name starts with "converters_" is renamed to a single converter
 * name taken from the mapping. This class also supplies the removal selectors: disabled data
 * points and converters, data-point pages with nothing filled in, and empty elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway716
{
    [ExcludeFromCodeCoverage]
    public class ConfigurationExporter : Transformation.Json.ConfigurationExporter
    {
        public static class ElementNames
        {
            public const string Slaves = "slaves";
        }

        /// <summary>
        /// Matches only "slave_" followed by one digit, so slave_0 to slave_9 are grouped, while a
        /// name such as slave_10 passes the XPath prefix test but stays outside "slaves".
        /// </summary>
        protected static Regex SlaveElementNameExpression = new Regex("^slave_[0-9]{1}$", RegexOptions.Compiled);

        protected static class XPathSelectors
        {
            public const string AllConverters = "//*[starts-with(name(), 'converters_')]";
            /// <summary>
            /// Selects dataPoint elements whose datapoint_type value is 'disabled', plus converter
            /// elements whose datapoint_type_input is 'disabled' and whose sibling description has
            /// an empty value.
            /// </summary>
            public const string AllDisabledDataPointsAndConverters = "//dataPoint/datapoint_type[@value='disabled']/parent::*|//converter/datapoint_type_input[@value='disabled' and ./../description[@value='']]/parent::*";
            public const string AllEmptyElements = "//*[not(node()) and not(@*)]";
            /// <summary>
            /// A page qualifies when it has exactly two child elements and its
            /// description_for_this_page text is empty.
            /// </summary>
            public const string AllEmptyDataPointsPages = "//dataPointsPage[count(./*) = 2 and description_for_this_page = '']";
            public const string ModbusSettingsSlaves = "modbus_settings/*[starts-with(name(), 'slave_')]";
        }
        
        /// <summary>
        /// Uses the Gateway 716 defaults from Common, which builds a new mapping and offset table
        /// for each exporter.
        /// </summary>
        public ConfigurationExporter(IDeviceService deviceService, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
            : this(deviceService, stream, Common.OffsetSettings, Common.Mapping, cancellationToken)
        { }

        public ConfigurationExporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default(CancellationToken))
            : base(deviceService, stream, offsetSettings, mapping, cancellationToken)
        { }

        protected override string[] RemoveUnnessaryElementsXPathSelectors
        {
            get
            {
                // Returned in this order: disabled items first, then empty pages, then elements
                // left with no child nodes and no attributes.
                return new[]
                {
                    XPathSelectors.AllDisabledDataPointsAndConverters,
                    XPathSelectors.AllEmptyDataPointsPages,
                    XPathSelectors.AllEmptyElements
                };
            }
        }

        protected override void MapSetterElement(XmlElement element, Mapping.Setter setterMapping)
        {
            // Slaves are grouped only for a setter under offset settings index 0 that has no base
            // index type; every other setter goes straight to the base mapping.
            if (setterMapping.OffsetSettingsIndex == 0)
            {
                if (!setterMapping.BaseIndexType.HasValue)
                {
                    // combine all slaves

                    XmlElement slavesElement = null;
                    XmlDocument document = element.OwnerDocument;

                    // The node list is copied with ToList because moving the slave elements
                    // changes the children that a live query would walk.
                    foreach (var slaveElement in document.DocumentElement.SelectNodes(XPathSelectors.ModbusSettingsSlaves).OfType<XmlElement>().ToList())
                    {
                        if (SlaveElementNameExpression.IsMatch(slaveElement.Name))
                        {
                            // The "slaves" element is created lazily and placed before the first
                            // matching slave, so it takes that slave's position; if nothing
                            // matches, no element is added.
                            if (slavesElement == null)
                            {
                                slavesElement = document.CreateElement(ElementNames.Slaves);
                                slaveElement.ParentNode.InsertBefore(slavesElement, slaveElement);
                            }

                            // Moved slaves stop being direct children of modbus_settings, so a
                            // later call finds nothing new to move.
                            slavesElement.AppendChild(slaveElement);
                        }
                    }
                }
            }

            // The base mapping still runs after any grouping, so it sees the restructured
            // document.
            base.MapSetterElement(element, setterMapping);
        }

        /// <summary>
        /// Removes all unnessary elements (disabled items, empty values and so on).
        /// </summary>
        /// <param name="exportDocument">The export document</param>
        protected override void RemoveUnnessaryElements(XmlDocument exportDocument)
        {
            // convert all converters arrays to singular elements

            var singularConverterElementName = Mapping.GetSetter(2, BaseIndexType.Block).MappedElementName;
            // Every "converters_*" element in the document gets the mapped name of the block
            // setter for offset settings index 2, whatever its number suffix.
            foreach (var element in exportDocument.DocumentElement.SelectNodes(XPathSelectors.AllConverters).OfType<XmlElement>().ToList())
            {
                element.Rename(singularConverterElementName);
            }

            // The rename happens first, so the base removal selectors see the renamed converter
            // elements.
            base.RemoveUnnessaryElements(exportDocument);
        }
    }
}
