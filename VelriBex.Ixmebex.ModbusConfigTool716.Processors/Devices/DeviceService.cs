using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.Project;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices
{
  /// <summary>The <see cref="DeviceService" /> class provides parameter-specific functionality (e.g. reading and writing parameters) for ETS devices.</summary>
  [ExcludeFromCodeCoverage]
  public class DeviceService : IDeviceService
  {
    #region Private Fields

    /// <summary>
    /// These fields stay null until ReadParameters has run through once. After that, the cache is
    /// never refreshed.
    /// </summary>
    private List<Parameter> parameters;

    /// <summary>
    /// Keyed by Parameter instance with the default reference equality, so only objects taken from
    /// this cache will be found.
    /// </summary>
    private Dictionary<Parameter, ParameterInstanceRef> parameterInstanceReferenceMapping;

    /// <summary>
    /// If two references share an id, the later one wins.
    /// </summary>
    private Dictionary<string, Parameter> parameterReferenceIdMapping;

    #endregion Private Fields

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="DeviceService" /> class.</summary>
    /// <param name="device">The ETS device to serve as a source for parameter-specific functionality.</param>
    public DeviceService(Device device)
    {
      ArgumentChecker.CheckNull(device, nameof(device));

      Device = device;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>The ETS device serving as a source for parameter-specific functionality.</summary>
    public Device Device { get; private set; }

    /// <summary>Gets the description of the device.</summary>
    public string Description { get { return Device.Description; } }

    /// <summary>Gets the name of the device.</summary>
    public string Name { get { return Device.Name; } }

    /// <summary>Gets the the parameters of the device.</summary>
    public Parameter[] Parameters
    {
      get
      {
        // Each call returns a new array copy, so callers cannot change the cached list.
        ReadParameters();

        return parameters.ToArray();
      }
    }

    #endregion Public Properties

    #region Public Events

    /// <summary>Occurs after parameters are read from the ETS device.</summary>
    public event EventHandler AfterReadParameters;

    /// <summary>Occurs before parameters are read from the ETS device.</summary>
    public event EventHandler BeforeReadParameters;

    #endregion Public Events

    #region Public Methods

    /// <summary>Gets the dynamic configuration of the whole ETS device.</summary>
    /// <returns>The dynamic configuration of the ETS device.</returns>
    public XmlDocument GetDynamicConfiguration()
    {
      return Device.Hardware2Program.ApplicationProgram.Dynamic;
    }

    /// <summary>Gets the parameter at a specific index in the <see cref="Parameters" />.</summary>
    /// <param name="index">The index of the parameter within the <see cref="Parameters" />.</param>
    /// <returns>The parameter at a specific index in the <see cref="Parameters" />.</returns>
    public Parameter GetParameter(int index)
    {
      ReadParameters();

      // An index outside the range returns null instead of throwing.
      if ((index >= 0) && (index < parameters.Count))
      {
        return parameters[index];
      }

      return null;
    }

    /// <summary>Gets the parameter with a specific reference id.</summary>
    /// <param name="referenceId">The reference id.</param>
    /// <returns>The parameter with a specific reference id.</returns>
    public Parameter GetParameter(string referenceId)
    {
      ReadParameters();

      // An unknown id returns null instead of throwing.
      return parameterReferenceIdMapping.GetValue(referenceId, null);
    }

    /// <summary>Gets the computed state of the specified parameter.</summary>
    /// <exception cref="System.ArgumentNullException">Thrown if any of the given parameters is <see langword="null" />.</exception>
    /// <param name="parameter">The parameter.</param>
    /// <returns><see langword="true" /> if the parameter is active, <see langword="false" /> otherwise.</returns>
    public bool GetParameterIsActive(Parameter parameter)
    {
      ArgumentChecker.CheckNull(parameter, nameof(parameter));

      ReadParameters();

      // This throws KeyNotFoundException for a Parameter that was not created by this service's
      // cache.
      return parameterInstanceReferenceMapping[parameter].IsActive;
    }

    /// <summary>Gets the value of a parameter - the arguments are evaluated first and variables are replaced before.</summary>
    /// <exception cref="System.ArgumentNullException">Thrown if any of the given parameters is <see langword="null" />.</exception>
    /// <param name="parameter">The parameter.</param>
    /// <returns>The string representation of the parameter value.</returns>
    public object GetParameterValue(Parameter parameter)
    {
      ArgumentChecker.CheckNull(parameter, nameof(parameter));

      ReadParameters();

      return parameterInstanceReferenceMapping[parameter].Value;
    }

    /// <summary>Reads all parameters from the ETS device.</summary>
    public void ReadParameters()
    {
      // Reading happens only once, and the before and after events fire only on the first call.
      if (parameters != null)
      {
        return;
      }

      OnBeforeReadParameters();

      // The list is built aside and cached only when every parameter has been read, so a failed
      // read is tried again on the next call.
      var readParameters = new List<Parameter>();
      parameterReferenceIdMapping = new Dictionary<string, Parameter>();
      parameterInstanceReferenceMapping = new Dictionary<Parameter, ParameterInstanceRef>();

      var index = 0;

      foreach (var parameterInstanceRef in Device.ParameterInstanceRefs)
      {
        var parameterRef = parameterInstanceRef.ParameterRef;

        // The index is the position in Device.ParameterInstanceRefs and matches the list index.
        // The name is the snake_case form of the parameter text, and the access type is parsed
        // from the SDK enum by name, ignoring case.
        var parameter = new Parameter(
          index,
          parameterRef.Id,
          parameterRef.Parameter.Text.ConvertToSnakeCase(false),
          parameterRef.Parameter.Value.GetType(),
          (AccessType)Enum.Parse(typeof(AccessType), parameterRef.Access.ToString(), true)
        );

        readParameters.Add(parameter);

        parameterReferenceIdMapping[parameter.ReferenceId] = parameter;
        parameterInstanceReferenceMapping[parameter] = parameterInstanceRef;

        index++;
      }

      parameters = readParameters;
      OnAfterReadParameters();
    }

    /// <summary>Sets the value of a parameter.</summary>
    /// <exception cref="System.ArgumentNullException">Thrown if any of the given parameters is <see langword="null" />.</exception>
    /// <param name="parameter">The parameter.</param>
    /// <param name="value">The value to set represented as string.</param>
    public void SetParameterValue(Parameter parameter, object value)
    {
      ArgumentChecker.CheckNull(parameter, nameof(parameter));

      ReadParameters();

      // This writes straight into the ETS instance reference and is not cached locally.
      parameterInstanceReferenceMapping[parameter].Value = value;
    }

    #endregion Public Methods

    #region Protected Methods

    /// <summary>Raises the <see cref="AfterReadParameters" /> event.</summary>
    protected virtual void OnAfterReadParameters()
    {
      AfterReadParameters?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>Raises the <see cref="BeforeReadParameters" /> event.</summary>
    protected virtual void OnBeforeReadParameters()
    {
      BeforeReadParameters?.Invoke(this, System.EventArgs.Empty);
    }

    #endregion Protected Methods

    #region Private Methods

    private int GetOffsetSettingsIndex(int parameterIndex, OffsetSettings[] offsetSettings)
    {
      // Returns the first range that contains the index, with both bounds inclusive, or -1 if none
      // does.
      for (var offsetSettingsIndex = 0; offsetSettingsIndex < offsetSettings.Length; offsetSettingsIndex++)
      {
        if ((parameterIndex >= offsetSettings[offsetSettingsIndex].MinimumParameterIndex) && (parameterIndex <= offsetSettings[offsetSettingsIndex].MaximumParameterIndex))
        {
          return offsetSettingsIndex;
        }
      }

      return -1;
    }

    #endregion Private Methods
  }

  /// <summary>The <see cref="Parameter" /> class represents a parameter of an ETS device.</summary>
  public class Parameter
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="Parameter" /> class.</summary>
    /// <param name="index">The index of the parameter.</param>
    /// <param name="referenceId">The reference id of the parameter.</param>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="type">The type of the parameter.</param>
    /// <param name="accessType">The access type of the parameter.</param>
    /// <exception cref="ArgumentException">Thrown if the given name is <see langword="null" /> or empty.</exception>
    /// <exception cref="ArgumentException">Thrown if the given reference id is <see langword="null" /> or empty.</exception>
    /// <exception cref="ArgumentNullException">Thrown if the given type is <see langword="null" />.</exception>
    public Parameter(int index, string referenceId, string name, Type type, AccessType accessType)
    {
      // The name check also fails when the snake_case conversion of the parameter text is empty.
      ArgumentChecker.CheckStringNullOrEmpty(referenceId, nameof(referenceId));
      ArgumentChecker.CheckStringNullOrEmpty(name, nameof(name));
      ArgumentChecker.CheckNull(type, nameof(type));

      this.Index = index;
      this.ReferenceId = referenceId;
      this.Name = name;
      this.Type = type;
      this.AccessType = accessType;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>The access type of the parameter.</summary>
    public AccessType AccessType { get; private set; }

    /// <summary>The index of the parameter within the <see cref="IDeviceService.Parameters" />.</summary>
    public int Index { get; private set; }

    /// <summary>The name of the parameter.</summary>
    public string Name { get; private set; }

    /// <summary>The reference id of the parameter.</summary>
    public string ReferenceId { get; private set; }

    /// <summary>The type of the parameter.</summary>
    public Type Type { get; private set; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>Returns a <see cref="System.String"></see> that represents this instance.</summary>
    /// <returns>A <see cref="System.String"></see> that represents this instance.</returns>
    [ExcludeFromCodeCoverage]
    public override string ToString()
    {
      return $"{nameof(Index)} = {Index}, {nameof(ReferenceId)} = {ReferenceId}, " +
        $"{nameof(Name)} = {Name}, {nameof(Type)} = {Type}";
    }

    #endregion Public Methods
  }
}
