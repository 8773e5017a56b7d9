using System.Diagnostics.CodeAnalysis;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway886
{
    /// <summary>
    /// Contains common offset setting values.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class Common
    {
        /// <summary>
        /// Gets the offset settings.
        /// </summary>
        /// <value>
        /// The offset settings.
        /// </value>
        public static OffsetSettings[] OffsetSettings
        {
            get
            {
                // A new array is built on each access, so callers never share an instance.
                return new[]
                {
                    new OffsetSettings(24, 54373, 217, 10, 4)
                };
            }
        }
    }
}
