using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation.Json
{
  /// <summary>The <see cref="ConfigurationExporter" /> class represents an ETS device configuration exporter in format: JSON.</summary>
  public class ConfigurationExporter : Transformation.ConfigurationExporter
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="ConfigurationExporter" /> class.</summary>
    /// <param name="deviceService">The parameter service providing parameter-specific functionality (e.g. reading and writing parameters).</param>
    /// <param name="stream">The stream to write the generated document to.</param>
    /// <param name="mapping">The mapping to be applied during the transformation. (optional: no mapping).</param>
    /// <param name="offsetSettings">The offset settings used to calculate the absolute index of a relative offset index. (optional: no offset settings)</param>
    /// <param name="cancellationToken">(optional: a token not to be cancelled)</param>
    public ConfigurationExporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default(CancellationToken))
      : base(deviceService, stream, offsetSettings, mapping, cancellationToken)
    {
    }

    #endregion Constructors

    #region Protected Methods

    /// <summary>Saves the configuration from the exporter document into the stream.</summary>
    /// <param name="exportDocument">The export document.</param>
    protected override void Save(XmlDocument exportDocument)
    {
      // The XML is transformed in place first, so the JSON is written from the mapped element
      // names rather than the raw parameter layout.
      Transform(exportDocument);
      SaveToJson(exportDocument);
    }

    /// <summary>Saves the configuration from the XML document into the stream as a JSON document.</summary>
    /// <param name="exportDocument">The export document.</param>
    protected virtual void SaveToJson(XmlDocument exportDocument)
    {
      // A null percentage leaves the progress bar as it is; the true flag flushes earlier messages
      // before saving starts.
      ReportProgressChanged(ProgressMessages.Save, null, InformationLevel.Default, 0, null, true);

      // The final true leaves the caller's stream open after the writer is disposed, so the caller
      // can still read or close it.
      using (var writer = new JsonTextWriter(new StreamWriter(Stream, Encoding.UTF8, DefaultBufferSize, true)))
      {
        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
        WriteElementToJson(exportDocument.DocumentElement, writer);
      }
    }

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Writes an XML element as a JSON array, object or scalar, reversing the layout the JSON
    /// importer builds.
    /// </summary>
    protected void WriteElementToJson(XmlElement element, JsonWriter writer)
    {
      // Check, if the element is an array (cope with empty array elements)
      if (element.ChildNodes.Count > 0 && element.Attributes.Count == 0 && element.ChildNodes[0].Name == Common.ElementNames.ArrayItem)
      {
        // An element counts as an array only when it has no attributes and its first child is
        // named "__array_item". An empty array becomes an empty element and is written as an empty
        // object.
        writer.WriteStartArray();

        foreach (XmlElement childElement in element.ChildNodes)
        {
          WriteElementToJson(childElement, writer);
        }

        writer.WriteEndArray();
      }
      else if (element.ChildNodes.Count > 0 || element.Attributes.Count != 1 || element.Attributes.Count == 1 && !element.HasAttribute("value"))
      {
        // Anything that is not a lone "value" attribute becomes an object, including an element
        // with no children and no attributes, which becomes "{}". Attributes other than "value"
        // are never written.
        writer.WriteStartObject();

        foreach (XmlElement childElement in element.ChildNodes)
        {
          writer.WritePropertyName(childElement.Name);
          WriteElementToJson(childElement, writer);
        }

        writer.WriteEndObject();
      }
      else
      {
        // The value is written as an integer if it parses as one, then as a double, and otherwise
        // as a string. So "42" becomes 42 and "1.5" becomes 1.5, and a string that happens to hold
        // digits loses its quotes.
        var valueStr = element.GetAttributeValue("value");

        // Check, if the value is an integer
        if (long.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out long valueInteger))
        {
          writer.WriteValue(valueInteger);
        }

        // Check, if the value is a floating-point number
        else if (double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double valueDouble))
        {
          writer.WriteValue(valueDouble);
        }

        // Fallback: the value is a string
        else
        {
          writer.WriteValue(valueStr);
        }
      }
    }

    #endregion Private Methods

    #region Nested Types

    /// <summary>The <see cref="ProgressMessages" /> class defines constants for progress messages reported via the <see cref="Processor.ProgressChanged" /> event.</summary>
    public static class ProgressMessages
    {
      #region Constants

      /// <summary>The progress message displayed while saving as JSON (variables: none).</summary>
      public const string Save = "Saving device configuration as JSON document...";

      #endregion Constants
    }

    #endregion Nested Types
  }
}
