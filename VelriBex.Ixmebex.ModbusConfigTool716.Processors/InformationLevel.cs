namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Lists information types in one list.
    /// </summary>
    public enum InformationLevel
    {
        /// <summary>
        /// Represents the default type.
        /// </summary>
        Default,
        /// <summary>
        /// Represents verbose information messages.
        /// </summary>
        Verbose,
        /// <summary>
        /// Represents a warning message.
        /// </summary>
        Warning,
        /// <summary>
        /// Represents an information message.
        /// </summary>
        Information
    }
}
