using System.Text;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Core.Extensions
{
    /// <summary>
    /// Contains extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts a text to snake case: words in lower case, joined by underscores. For example,
        /// "Slave 1" becomes "slave_1" and "ModbusSettings" becomes "modbus_settings".
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="allowLeadingDigit">
        /// If false, the result is an XML element name, and one that would start with a digit gets a
        /// leading underscore ("1 bit" becomes "_1_bit"); if true, it is a value ("1_bit").
        /// </param>
        public static string ConvertToSnakeCase(this string text, bool allowLeadingDigit = false)
        {
            var builder = new StringBuilder(text.Length);
            var startsWord = false;

            for (var index = 0; index < text.Length; index++)
            {
                var character = text[index];

                // Any character other than a letter or digit separates words and is dropped.
                if (!char.IsLetterOrDigit(character))
                {
                    startsWord = true;
                    continue;
                }

                // A capital letter after a small letter or a digit starts a new word.
                if (char.IsUpper(character) && index > 0 && (char.IsLower(text[index - 1]) || char.IsDigit(text[index - 1])))
                {
                    startsWord = true;
                }

                if (startsWord && builder.Length > 0)
                {
                    builder.Append('_');
                }

                startsWord = false;
                builder.Append(char.ToLowerInvariant(character));
            }

            if (!allowLeadingDigit && builder.Length > 0 && char.IsDigit(builder[0]))
            {
                builder.Insert(0, '_');
            }

            return builder.ToString();
        }
    }
}
