/*
 * Text helpers: joining lists into comma-separated text, lenient parsing of numbers, booleans and
 * enum names, shortening text for display, and making text safe as a file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Garveno.Client
{
    public static class StringHelper
    {
        /// <summary>
        /// Joins the items' text with commas, e.g. [1, 2] gives "1,2"; enums give their names and a
        /// null list gives an empty string.
        /// </summary>
        public static string JoinArray<T>(this IEnumerable<T> items, string separator = ",")
        {
            if (items == null)
            {
                return string.Empty;
            }
            return string.Join(separator, items.Select(it => Convert.ToString(it, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Accepts true/false in any case and numbers (non-zero is true); other text gives the default.
        /// </summary>
        public static bool GetBool(string text, bool defaultValue = false)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue;
            }
            if (bool.TryParse(text.Trim(), out bool value))
            {
                return value;
            }
            if (int.TryParse(text.Trim(), out int number))
            {
                return number != 0;
            }
            return defaultValue;
        }

        /// <summary>
        /// The value as an int: text is parsed, numbers (such as a database's long) are converted;
        /// null, DBNull and anything unreadable give the default.
        /// </summary>
        public static int GetIntDefault(this object value, int defaultValue = 0)
        {
            if (value is string text)
            {
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : defaultValue;
            }
            try
            {
                return value is IConvertible && !(value is DBNull) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Splits the text on the separators and trims each part; null gives an empty array.
        /// </summary>
        public static string[] GetArray(this string text, params char[] separators)
        {
            return text == null ? new string[0] : text.Split(separators).Select(it => it.Trim()).ToArray();
        }

        /// <summary>
        /// Parses an enum name (ignoring case) or number; empty or unknown text gives null.
        /// </summary>
        public static T? GetEnumValue<T>(this string text) where T : struct
        {
            if (!string.IsNullOrWhiteSpace(text) && Enum.TryParse(text.Trim(), true, out T value)
                && Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Cuts text longer than maxLength to maxLength characters, the last three being "...";
        /// with singleLine, only the first line is kept.
        /// </summary>
        public static string LimitStringLength(this string text, int maxLength, bool singleLine = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (singleLine)
            {
                int lineEnd = text.IndexOfAny(new[] { '\r', '\n' });
                if (lineEnd >= 0)
                {
                    text = text.Substring(0, lineEnd);
                }
            }
            if (maxLength <= 0 || text.Length <= maxLength)
            {
                return text;
            }
            return maxLength > 3 ? text.Substring(0, maxLength - 3) + "..." : text.Substring(0, maxLength);
        }

        /// <summary>
        /// Drops every whitespace character, line breaks included.
        /// </summary>
        public static string RemoveWhiteSpace(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Decodes Base64 (also the URL-safe form, with or without padding) into UTF-8 text.
        /// </summary>
        public static string DecodeBase64(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            string base64 = text.Trim().Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Replaces the characters that a file name may not hold with "_".
        /// </summary>
        public static string EscapeFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
