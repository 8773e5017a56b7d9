namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices
{
    using System;
    using System.Xml;

    /// <summary>
    /// Represents a virtual device service.
    /// </summary>
    public interface IDeviceService
    {
        #region Properties

        /// <summary>
        /// Gets the description of the current device service.
        /// </summary>
        /// <value>
        /// The description of the current device service.
        /// </value>
        string Description
        {
            get;
        }

        /// <summary>
        /// Gets the display name of the current device service.
        /// </summary>
        /// <value>
        /// The display name of the current device service.
        /// </value>
        string Name
        {
            get;
        }

        /// <summary>
        /// Gets the list of available parameters.
        /// </summary>
        /// <value>
        /// The list of available parameters.
        /// </value>
        Parameter[] Parameters
        {
            // Holds the parameters that GetParameter(int) and GetParameter(string) look up.
            get;
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs after parameters have been read.
        /// </summary>
        event EventHandler AfterReadParameters;

        /// <summary>
        /// Occurs before parameters are read.
        /// </summary>
        event EventHandler BeforeReadParameters;
        #endregion Events

        #region Methods

        /// <summary>
        /// Gets a dynamic device configuration.
        /// </summary>
        /// <returns>
        /// The <see cref="XmlDocument"/> of the device configuration or a null reference if it is not supported.
        /// </returns>
        XmlDocument GetDynamicConfiguration();

        /// <summary>
        /// Gets the parameter at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index to get the parameter from.
        /// </param>
        /// <returns>
        /// The <see cref="Parameter"/> at the specified <paramref name="index"/>.
        /// </returns>
        Parameter GetParameter(int index);

        /// <summary>
        /// Gets the parameter at the specified reference identifier.
        /// </summary>
        /// <param name="referenceId">
        /// The reference identifier to search for.
        /// </param>
        /// <returns>
        /// The <see cref="Parameter"/> for the given reference identifier.
        /// </returns>
        Parameter GetParameter(string referenceId);

        /// <summary>
        /// Gets a value indicating whether the parameter is active.
        /// </summary>
        /// <param name="parameter">
        /// The parameter to check.
        /// </param>
        /// <returns>true" if the parameter is active; otherwise, "false"</returns>
        bool GetParameterIsActive(Parameter parameter);

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The value of the parameter.
        /// </returns>
        object GetParameterValue(Parameter parameter);

        /// <summary>
        /// Reads the parameters by raising the <see cref="BeforeReadParameters"/> event first and the <see cref="AfterReadParameters"/> event later.
        /// </summary>
        void ReadParameters();

        /// <summary>
        /// Sets the value of the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter to be assigned.
        /// </param>
        /// <param name="value">
        /// The value to be set.
        /// </param>
        void SetParameterValue(Parameter parameter, object value);
        #endregion Methods
    }
}
