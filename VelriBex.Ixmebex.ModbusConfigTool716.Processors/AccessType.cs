namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Lists access types in one list.
    /// </summary>
    public enum AccessType
    {
        /// <summary>
        /// Represents a none type.
        /// </summary>
        None,
        /// <summary>
        /// Reads-only access type.
        /// </summary>
        Read,
        /// <summary>
        /// Reads/writes access type.
        /// </summary>
        ReadWrite
    }
}
