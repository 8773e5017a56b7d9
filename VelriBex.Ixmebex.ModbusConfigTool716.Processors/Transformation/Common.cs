namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Transformation
{
    /// <summary>
    /// Provides some more pieces of information.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Provides the element names.
        /// </summary>
        public static class ElementNames
        {
            /// <summary>
            /// "__array_item"
            /// </summary>
            public const string ArrayItem = "__array_item";
        }
    }
}
