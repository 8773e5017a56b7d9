using System;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper
{
    /// <summary>
    /// Checks arguments and throws the matching exception for an invalid one.
    /// </summary>
    public static class ArgumentChecker
    {
        /// <summary>
        /// Checks that the specified value is not null.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="name">The name of the argument.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        public static void CheckNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Checks that the specified string is neither null nor empty.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="name">The name of the argument.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty.</exception>
        public static void CheckStringNullOrEmpty(string value, string name)
        {
            CheckNull(value, name);

            if (value.Length == 0)
            {
                throw new ArgumentException("The value must not be empty.", name);
            }
        }
    }
}
