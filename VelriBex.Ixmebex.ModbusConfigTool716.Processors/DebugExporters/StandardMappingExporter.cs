using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.DebugExporters
{
  /// <summary>The <see cref="StandardMappingExporter" /> class generates a standard mapping document (format: XML) for all mappings (enumerations, setters and values).</summary>
  /// <seealso cref="Processor" />
  [ExcludeFromCodeCoverage]
  public class StandardMappingExporter : Processor
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="StandardMappingExporter" /> class.</summary>
    /// <param name="deviceService">The parameter service providing parameter-specific functionality (e.g. reading and writing parameters).</param>
    /// <param name="stream">The stream to write the generated document to.</param>
    /// <param name="offsetSettings">The offset settings used to calculate the absolute index of a relative offset index (optional: none).</param>
    /// <param name="cancellationToken">(optional: a token not to be cancelled)</param>
    public StandardMappingExporter(IDeviceService deviceService, Stream stream, OffsetSettings[] offsetSettings, CancellationToken cancellationToken = default(CancellationToken))
      : base(deviceService, stream, offsetSettings, cancellationToken)
    {
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>Executes this instance.</summary>
    /// <exception cref="T:Exceptions.ExecuteException">Thrown if any error occurs during the execution process (see inner exception for more details).</exception>
    public override void Execute()
    {
      // Progress starts at 0 and ends at 100. The enumeration pass covers 0 to 49 and the value
      // pass covers 50 to 99.
      CancellationToken.ThrowIfCancellationRequested();

      ReportProgressChanged(ProgressMessages.StartExecution, null, InformationLevel.Default, 0, 0, true);

      // The cache must be filled before the DeviceService cast below. The cast requires the
      // concrete DeviceService type.
      DeviceService.ReadParameters();

      // Create XML document
      var document = new XmlDocument();
      document.AppendChild(document.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null));

      var mapping = (XmlElement)document.AppendChild(document.CreateElement("Mapping"));

      // Start to generate the mapped document
      // 1. Generate enumerations section
      var parameterInstanceRefs = ((DeviceService)DeviceService).Device.ParameterInstanceRefs;

      mapping.AppendChild(document.CreateComment("\r\n" +
        "    All enumeration mappings are placed in the following section. \r\n" +
        "    Please note, that all values and mapped values within an enumeration mapping must be unique \r\n" +
        "    (this is also verified via XML schema file \"Mapping.xsd\"). \r\n" +
        "  "));

      var index = -1;
      var progressPercentage = 0;

      var enumerations = new SortedDictionary<string, TypeRestrictionEnumeration[]>();

      foreach (ParameterInstanceRef parameterInstanceRef in parameterInstanceRefs)
      {
        CancellationToken.ThrowIfCancellationRequested();

        index++;
        // Example: index 30 of 60 gives 50, halved to 25. A device with no parameters skips this
        // loop, so the division by zero never happens.
        progressPercentage = (index * 100) / parameterInstanceRefs.Count;
        progressPercentage /= 2;

        var parameterRef = parameterInstanceRef.ParameterRef;
        var parameter = parameterRef.Parameter;

        ReportProgressChanged(ProgressMessages.CheckParameterForEnumerationMapping, new object[] { parameterRef.Id }, InformationLevel.Default, 0, progressPercentage, false);

        // Parameters may be writable only (also ignoring invalid parameters)
        if (parameterRef.Access == Knx.Ets.Common.Types.Enumerations.Access.ReadWrite)
        {
          if (parameter.ParameterType is ParameterTypeRestriction parameterTypeRestriction)
          {
            // Restriction types are deduplicated by name, and only the first occurrence's items
            // are kept. The sorted dictionary writes enumerations in ordinal order by name.
            if (!enumerations.ContainsKey(parameterTypeRestriction.Name))
            {
              enumerations.Add(parameterTypeRestriction.Name, parameterTypeRestriction.Enumerations.OfType<TypeRestrictionEnumeration>().ToArray());
            }
          }
        }
      }

      var enumerationsElement = (XmlElement)mapping.AppendChild(document.CreateElement("Enumerations"));

      foreach (var enumeration in enumerations)
      {
        ReportProgressChanged(ProgressMessages.ExportEnumerationMapping, new object[] { enumeration.Key }, InformationLevel.Default, 0, null, false);

        var enumerationElement = (XmlElement)enumerationsElement.AppendChild(document.CreateElement("Enumeration"));
        enumerationElement.SetAttributeValue("Id", enumeration.Key);

        foreach (var item in enumeration.Value)
        {
          var itemElement = (XmlElement)enumerationElement.AppendChild(document.CreateElement("Item"));
          itemElement.SetAttributeValue("Value", item.Value);

          var mappedItem = item.Text.ConvertToSnakeCase(true);
          // If the snake_case text is empty, the raw text is used so MappedValue is never left
          // blank.
          mappedItem = string.IsNullOrEmpty(mappedItem) ? item.Text : mappedItem;

          itemElement.SetAttributeValue("MappedValue", mappedItem);
        }
      }

      // 2. Generate setters section
      mapping.AppendChild(document.CreateComment("\r\n" +
        "    All setter mappings are placed in the following section. \r\n" +
        "    Please note, that the mapped XML element names must be unique across the whole file. \r\n" +
        "  "));

      var settersElement = (XmlElement)mapping.AppendChild(document.CreateElement("Setters"));

      // 3. Generate values section
      mapping.AppendChild(document.CreateComment("\r\n" +
        "    All value mappings are placed in the following section. \r\n" +
        "    An absolute value maps an absolute index to the corresponding XML element name. \r\n" +
        "    A relative value maps an offset settings index, base index type, base index and relative offset to the corresponding XML element name. \r\n" +
        "    Please note, that the mapped XML element names including the context (and the offset settings \r\n" +
        "    index for relative values) must be unique for absolute and relative values. \r\n" +
        "    (this is also verified via XML schema file \"Mapping.xsd\"). \r\n" +
        "    \r\n" +
        "    To ensure uniqueness there are two different possibilities: \r\n" +
        "    1. Make sure that the mapped XML element name is unique across the whole file. \r\n" +
        "    2. If the same mapped XML element names are used, the context must be specified to identify the value regarding values that have been read previously. \r\n" +
        "       The context must be in the format: \"name_1=v_1,v_2,...,v_n;name_2=values;...;name_n=values\". \r\n" +
        "       Sometimes, it's necessary to clear values that have been read previously (because they are not read for each object). \r\n" +
        "       This can be done via the ContextToClear attribute. The context to clear must be in the format: \"name_1;name_2;...;name_n\". \r\n" +
        "  "));

      var valuesElement = (XmlElement)mapping.AppendChild(document.CreateElement("Values"));

      // index is reset so this pass runs through the same positions as DeviceService's parameter
      // indices.
      index = -1;
      var exportedValues = new HashSet<string>();

      foreach (ParameterInstanceRef parameterInstanceRef in parameterInstanceRefs)
      {
        CancellationToken.ThrowIfCancellationRequested();

        index++;
        progressPercentage = (index * 100) / parameterInstanceRefs.Count;
        // Example: index 30 of 60 gives 50, which becomes 25 + 50 = 75.
        progressPercentage = (progressPercentage / 2) + 50;

        var parameterRef = parameterInstanceRef.ParameterRef;
        var parameter = parameterRef.Parameter;

        ReportProgressChanged(ProgressMessages.CheckParameterForValueMapping, new object[] { parameterRef.Id }, InformationLevel.Default, 0, progressPercentage, false);

        // Parameters may be writable only (also ignoring invalid parameters)
        if (parameterRef.Access == Knx.Ets.Common.Types.Enumerations.Access.ReadWrite)
        {
          var enumerationName = "";

          if (parameter.ParameterType is ParameterTypeRestriction parameterTypeRestriction)
          {
            enumerationName = parameterTypeRestriction.Name;
          }

          // A parameter inside an offset range gets a relative mapping. Any other parameter gets
          // an absolute mapping by index.
          var offsetSettingsIndex = GetOffsetSettingsIndex(index);

          // Add a relative value
          XmlElement valueElement = null;
          var exportedValue = "";

          if (offsetSettingsIndex >= 0)
          {
            // Calculate the relative offset
            var offsetSettings = OffsetSettings[offsetSettingsIndex];

            var baseIndexType = default(BaseIndexType);
            var relativeOffset = -1;

            // Block-relative takes precedence over object-relative.
            if (offsetSettings.CheckIsBlockRelative(index))
            {
              baseIndexType = BaseIndexType.Block;
              relativeOffset = offsetSettings.GetBlockRelativeOffset(index);
            }
            else
            {
              baseIndexType = BaseIndexType.Object;
              relativeOffset = offsetSettings.GetObjectRelativeOffset(index);
            }

            // The key looks like "0-Block:3" and identifies the relative slot. Later parameters
            // that land on the same slot are skipped, so only the first one's name is exported.
            exportedValue = string.Format(CultureInfo.InvariantCulture, "{0}-{1}:{2}", offsetSettingsIndex, baseIndexType, relativeOffset);

            if (exportedValues.Contains(exportedValue))
            {
              ReportProgressChanged(ProgressMessages.SkipParameterForValueMapping, new object[] { exportedValue, parameterRef.Id }, InformationLevel.Default, 0, null, false);
              continue;
            }

            ReportProgressChanged(ProgressMessages.ExportValueMapping, new object[] { exportedValue }, InformationLevel.Default, 0, null, false);

            valueElement = (XmlElement)valuesElement.AppendChild(document.CreateElement("RelativeValue"));
            valueElement.SetAttributeValue("OffsetSettingsIndex", offsetSettingsIndex);
            valueElement.SetAttributeValue("BaseIndexType", baseIndexType);
            valueElement.SetAttributeValue("RelativeOffset", relativeOffset);
          }

          // Add an absolute value
          else
          {
            // The "@" prefix keeps absolute keys from colliding with relative ones. Absolute
            // indices are unique, so they never repeat.
            exportedValue = string.Format(CultureInfo.InvariantCulture, "@{0}", index);

            if (exportedValues.Contains(exportedValue))
            {
              ReportProgressChanged(ProgressMessages.SkipParameterForValueMapping, new object[] { exportedValue, parameterRef.Id }, InformationLevel.Default, 0, null, false);
              continue;
            }

            ReportProgressChanged(ProgressMessages.ExportValueMapping, new object[] { exportedValue }, InformationLevel.Default, 0, null, false);

            valueElement = (XmlElement)valuesElement.AppendChild(document.CreateElement("AbsoluteValue"));
            valueElement.SetAttributeValue("Index", index);
          }

          // Context is left empty for the user to fill in when element names clash.
          valueElement.SetAttributeValue("Context", "");

          var mappedParameter = parameter.Text.ConvertToSnakeCase(false);
          mappedParameter = string.IsNullOrEmpty(mappedParameter) ? parameter.Text : mappedParameter;

          valueElement.SetAttributeValue("MappedElementName", mappedParameter);

          if (!string.IsNullOrEmpty(enumerationName))
          {
            valueElement.SetAttributeValue("EnumerationReference", enumerationName);
          }

          // The key is recorded only after the element is fully written, so a skipped parameter
          // never reserves a slot.
          exportedValues.Add(exportedValue);
        }
      }

      // 4. Save the execution result
      document.Save(Stream);

      ReportProgressChanged(ProgressMessages.ExecutionCompleted, null, InformationLevel.Default, 0, 100, true);
    }

    #endregion Public Methods

    #region Nested Types

    /// <summary>The <see cref="ProgressMessages" /> class defines constants for progress messages reported via the <see cref="Processor.ProgressChanged" /> event.</summary>
    public static class ProgressMessages
    {
      #region Constants

      /// <summary>The progress message displayed while checking a parameter for enumeration mapping (variables: parameter reference id).</summary>
      public const string CheckParameterForEnumerationMapping = "Checking parameter \"{0}\" for enumeration mapping...";

      /// <summary>The progress message displayed while checking a parameter for value mapping (variables: parameter reference id).</summary>
      public const string CheckParameterForValueMapping = "Checking parameter \"{0}\" for value mapping...";

      /// <summary>The progress message displayed while execution has been completed (variables: none).</summary>
      public const string ExecutionCompleted = "Export has been completed.";

      /// <summary>The progress message displayed while exporting an enumeration mapping (variables: enumeration name).</summary>
      public const string ExportEnumerationMapping = "Exporting enumeration mapping \"{0}\"...";

      /// <summary>The progress message displayed while exporting a value mapping (variables: exported value).</summary>
      public const string ExportValueMapping = "Exporting value mapping \"{0}\"...";

      /// <summary>The progress message displayed while skipping a parameter for value mapping, because it has been exported previously (variables: exported value, parameter reference id).</summary>
      public const string SkipParameterForValueMapping = "Skipping parameter {0} (\"{1}\") for value mapping as it has been exported already...";

      /// <summary>The progress message displayed while starting execution (variables: none).</summary>
      public const string StartExecution = "Exporting standard mapping for the parameters of the ETS device...";

      #endregion Constants
    }

    #endregion Nested Types
  }
}
