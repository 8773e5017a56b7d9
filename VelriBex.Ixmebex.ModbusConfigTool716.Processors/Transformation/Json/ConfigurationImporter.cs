using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation.Json
{
  /// <summary>The <see cref="ConfigurationImporter" /> class represents an ETS device configuration importer in format: JSON.</summary>
  public class ConfigurationImporter : Transformation.ConfigurationImporter
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="ConfigurationImporter" /> class.</summary>
    /// <param name="deviceService">The parameter service providing parameter-specific functionality (e.g. reading and writing parameters).</param>
    /// <param name="stream">The stream to read the import document from.</param>
    /// <param name="mapping">The mapping to be applied during the transformation (optional: no mapping).</param>
    /// <param name="offsetSettings">The offset settings used to calculate the absolute index of a relative offset index (optional: no offset settings).</param>
    /// <param name="cancellationToken">(optional: a token not to be cancelled)</param>
    public ConfigurationImporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, Mapping mapping, CancellationToken cancellationToken = default(CancellationToken))
      : base(deviceService, stream, offsetSettings, mapping, cancellationToken)
    {
    }

    #endregion Constructors

    #region Protected Methods

    /// <summary>Loads and returns the import document.</summary>
    /// <returns> The import document. </returns>
    /// <exception cref="T:Exceptions.ExecuteException">Thrown if any error occurs during the load process (see inner exception for more details).</exception>
    protected override XmlDocument Load()
    {
      // TransformBack runs only after the whole JSON has been turned into XML, so the mapping
      // always sees a complete tree.
      var importDocument = LoadFromJson();
      TransformBack(importDocument);
      return importDocument;
    }

    /// <summary>Loads the configuration from the stream (document in format: JSON) into a new XML document.</summary>
    protected virtual XmlDocument LoadFromJson()
    {
      ReportProgressChanged(ProgressMessages.Load, null, InformationLevel.Default, 0, null, true);

      var importDocument = new XmlDocument();

      // The reader detects the encoding from a byte order mark and falls back to UTF-8. The final
      // true leaves the caller's stream open.
      using (var reader = new JsonTextReader(new StreamReader(Stream, Encoding.UTF8, true, DefaultBufferSize, true)))
      {
        // Strings shaped like dates are kept as written instead of being parsed into dates.
        reader.DateParseHandling = DateParseHandling.None;

        // nodeName holds the last property name until the next object, array or value token uses
        // it up. It is reset to null afterwards so array members fall back to "__array_item".
        string nodeName = null;
        XmlElement element = null;

        try
        {
          while (reader.Read())
          {
            // Obtain the node name - necessary for every JSON object and value token
            if (reader.TokenType == JsonToken.PropertyName)
            {
              nodeName = (string)reader.Value;
            }

            // Add JSON start object or array token
            else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
              // Create XML root if it does not exist yet
              if (importDocument.DocumentElement == null)
              {
                // The outermost object or array becomes the root "parameters", whatever its own
                // name. A top-level scalar reaches the value branch with no element and fails
                // there.
                element = (XmlElement)importDocument.AppendChild(importDocument.CreateElement("parameters"));
              }
              else
              {
                // Apply XML default node name if necessary
                if (string.IsNullOrEmpty(nodeName))
                {
                  // Array members have no property name, so they get "__array_item", which the
                  // exporter uses to detect arrays.
                  nodeName = Common.ElementNames.ArrayItem;
                }

                element = (XmlElement)element.AppendChild(importDocument.CreateElement(nodeName));

                nodeName = null;
              }
            }

            // Go one level up
            else if (reader.TokenType == JsonToken.EndObject || reader.TokenType == JsonToken.EndArray)
            {
              // At the root, ParentNode is the XmlDocument, so the cast yields null. Any token
              // after that point would fail.
              element = element.ParentNode as XmlElement;
            }

            // Add JSON value
            else
            {
              // Each scalar becomes a child element holding its text in a "value" attribute. A
              // JSON null becomes an empty string. Array members get "__array_item" as above.
              var valueElement = importDocument.CreateElement(string.IsNullOrEmpty(nodeName) ? Common.ElementNames.ArrayItem : nodeName);
              element.AppendChild(valueElement);

              // The invariant culture keeps numbers such as 1.5 from being written with a comma on
              // systems with a different regional format.
              valueElement.SetAttribute("value", Convert.ToString(reader.Value, CultureInfo.InvariantCulture));

              nodeName = null;
            }
          }

          if (importDocument.DocumentElement == null)
          {
            // Empty input produces no tokens, so this turns it into an error instead of returning
            // an empty document.
            throw new InvalidOperationException("No root XML element has been loaded.");
          }
        }
        catch (Exception exception)
        {
          if (exception is JsonReaderException jsonReaderException)
          {
            // Only JSON syntax errors are wrapped, together with the JSON path where reading
            // failed. All other exceptions are rethrown unchanged.
            throw new ExecuteException("An error occured while importing the configuration (see the current path/inner exception for more details).", jsonReaderException.Path, exception);
          }

          throw;
        }
      }

      return importDocument;
    }

    #endregion Protected Methods

    #region Nested Types

    /// <summary>The <see cref="ProgressMessages" /> class defines constants for progress messages reported via the <see cref="Processor.ProgressChanged" /> event.</summary>
    public static class ProgressMessages
    {
      #region Constants

      /// <summary>The progress message displayed while loading from JSON (variables: none).</summary>
      public const string Load = "Loading device configuration from JSON document...";

      #endregion Constants
    }

    #endregion Nested Types
  }
}
