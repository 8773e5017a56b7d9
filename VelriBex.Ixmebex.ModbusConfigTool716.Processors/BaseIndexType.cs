namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Lists types of base index type in one list.
    /// </summary>
    public enum BaseIndexType
    {
        /// <summary>
        /// Represents the block.
        /// </summary>
        Block,
        /// <summary>
        /// Represents the object.
        /// </summary>
        Object
    }
}
