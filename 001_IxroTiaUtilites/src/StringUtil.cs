using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Text helpers, and the extension methods that turn strings and sequences into text.
    /// </summary>
    public static class StringUtil
    {
        #region Formatting

        /// <summary>
        /// string.Format that never throws: on a bad pattern the pattern is returned with the
        /// arguments appended after ": ".
        /// </summary>
        public static string SafeFormat(IFormatProvider provider, string pattern, params object[] args)
        {
            if (pattern == null) return ToList(args);
            if (args == null || args.Length == 0) return pattern;
            try
            {
                return string.Format(provider, pattern, args);
            }
            catch (FormatException)
            {
                return pattern + ": " + ToList(args);
            }
        }

        public static string SafeFormat(string pattern, params object[] args)
        {
            return SafeFormat(null, pattern, args);
        }

        /// <summary>
        /// The arguments are computed only here, and one that throws is shown as the exception's
        /// message instead of failing the call.
        /// </summary>
        public static string SafeFormat(string pattern, params Func<object>[] args)
        {
            return SafeFormat(null, pattern, args.Select(a =>
            {
                try { return a(); }
                catch (Exception ex) { return "<" + ex.Message + ">"; }
            }).ToArray());
        }

        /// <summary>
        /// Left-pads text with c to totalWidth characters; longer text is returned as it is.
        /// </summary>
        public static string Pad(char c, int totalWidth, string text)
        {
            return (text ?? "").PadLeft(totalWidth, c);
        }

        public static string ToHex(byte[] bytes)
        {
            return ToHex(bytes, false);
        }

        /// <summary>
        /// Two hex digits per byte, lowercase unless upperCase is set.
        /// </summary>
        public static string ToHex(byte[] bytes, bool upperCase)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                builder.Append(b.ToString(upperCase ? "X2" : "x2"));
            return builder.ToString();
        }

        public static string FirstUpper(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Capitalizes the first letter of every word and leaves the other letters as they are.
        /// </summary>
        public static string TitleCase(string text)
        {
            return text == null ? null : string.Join(" ", text.Split(' ').Select(FirstUpper));
        }

        /// <summary>
        /// The first of the texts that is neither null nor empty, or null; later texts are not
        /// computed.
        /// </summary>
        public static string Coalesce(params Func<string>[] texts)
        {
            foreach (var text in texts)
            {
                var value = text();
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return null;
        }

        /// <summary>
        /// "HelloWorld" with ' ' gives "Hello World": a separator before each capital that follows
        /// a lowercase letter or a digit.
        /// </summary>
        public static string ConvertFromCaps(this string text, char separator)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var builder = new StringBuilder(text.Length + 8);
            for (var i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i]) && char.IsLetterOrDigit(text[i - 1]) && !char.IsUpper(text[i - 1]))
                    builder.Append(separator);
                builder.Append(text[i]);
            }
            return builder.ToString();
        }

        #endregion

        #region Parts of a text

        /// <summary>
        /// The first length characters, or the whole text when it is shorter.
        /// </summary>
        public static string Left(this string text, int length)
        {
            return text == null || text.Length <= length ? text : text.Substring(0, length);
        }

        /// <summary>
        /// The text before the first delimiter, or the whole text when there is none.
        /// </summary>
        public static string Left(this string text, char delimiter)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var index = text.IndexOf(delimiter);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The text after the last delimiter, or the whole text when there is none.
        /// </summary>
        public static string Right(this string text, char delimiter)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return text.Substring(text.LastIndexOf(delimiter) + 1);
        }

        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            return text != null && value != null && text.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// True when the text holds any of the values, ignoring case.
        /// </summary>
        public static bool ContainsAny(this string text, params string[] values)
        {
            return text != null && values.Any(v => text.Contains(v, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Null or empty

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return CollectionUtil.IsNullOrEmpty(items);
        }

        #endregion

        #region Joining sequences

        public static string FoldToDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText, string delimiter)
        {
            return string.Join(delimiter, items.Select(toText));
        }

        public static string FoldToDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText, char delimiter)
        {
            return string.Join(delimiter.ToString(), items.Select(toText));
        }

        public static string FoldToDelimitedList(this IEnumerable<string> items, string delimiter)
        {
            return string.Join(delimiter, items);
        }

        public static string FoldToCommaDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText)
        {
            return items.FoldToDelimitedList(toText, ", ");
        }

        public static string FoldToLines<T>(this IEnumerable<T> items, Func<T, string> toText)
        {
            return items.FoldToDelimitedList(toText, "\r\n");
        }

        /// <summary>
        /// The items' texts joined with the separator; null items show as "null".
        /// </summary>
        public static string ToList<T>(this IEnumerable<T> items, string separator)
        {
            return ListUtil.ToList(items, i => i == null ? "null" : i.ToString(), separator);
        }

        public static string ToList(object[] items)
        {
            return items.ToList(", ");
        }

        public static string ToCsv(this IEnumerable<string> items)
        {
            return string.Join(",", items);
        }

        public static string ToLines(this IEnumerable<string> items)
        {
            return string.Join("\r\n", items);
        }

        #endregion
    }
}
