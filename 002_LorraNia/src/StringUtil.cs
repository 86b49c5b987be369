/*
 * Fills named placeholders such as {name} or {item.value} by evaluating each against a source
 * object and rewriting it as a positional index for string.Format. It also cuts out the text after
 * a delimiter.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace LorraNia
{
    using System;

    internal static class StringUtil
    {
        private static object Eval(object source, string expression)
        {
            try
            {
                return DataBinder.Eval(source, expression);
            }
            catch (HttpException ex)
            {
                // A property the binder cannot resolve therefore surfaces as a FormatException,
                // the same type string.Format raises for a bad pattern.
                throw new FormatException(null, ex);
            }
        }

        public static string FormatNamed(string format, object source) => FormatNamed(format, null, source);

        public static string FormatNamed(string format, IFormatProvider? provider, object source, bool ignoreFormat = false)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));

            var values = new List<object?>();
            var rewrittenFormat = Regex.Replace(format,
                @"(?<start>\{)+(?<property>[\w\.\[\]]+)(?<format>:[^}]+)?(?<end>\})+",
                m =>
                {
                    var startGroup = m.Groups["start"];
                    var propertyGroup = m.Groups["property"];
                    var formatGroup = m.Groups["format"];
                    var endGroup = m.Groups["end"];

                    var openings = startGroup.Captures.Count;
                    var closings = endGroup.Captures.Count;

                    // Brace runs are counted. An even number of openings is an escape and is left
                    // untouched, so "{{name}}" stays as it is and string.Format later prints
                    // {name}. "{{{name}}}" has three openings, becomes "{{{0}}}", and prints the
                    // value wrapped in braces.
                    if (openings > closings || openings % 2 == 0) return m.Value;

                    // The name 0 stands for the source object itself. Each match appends one
                    // value, so "{a} {b:N2}" becomes "{0} {1:N2}" with values [a, b].
                    values.Add(propertyGroup.Value == "0"
                        ? source
                        : Eval(source, propertyGroup.Value));

                    return !ignoreFormat 
                        ? new string('{', openings) + (values.Count - 1).ToString() + formatGroup.Value + new string('}', closings)
                        : new string('{', openings) + (values.Count - 1).ToString() + new string('}', closings);

                },
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

            return string.Format(provider, rewrittenFormat, values.ToArray());
        }

        public static string Right(string text, string delimiter)
        {
            if (string.IsNullOrEmpty(delimiter)) throw new ArgumentNullException(nameof(delimiter));
            if (string.IsNullOrEmpty(text)) return text;
            int index = text.LastIndexOf(delimiter, StringComparison.InvariantCultureIgnoreCase);
            if (index < 0) return text;
            return Right(text, index + delimiter.Length);
        }

        public static string Right(string text, char delimiter)
        {
            if (string.IsNullOrEmpty(text)) return text;
            int index = text.LastIndexOf(delimiter);
            // When the delimiter is not found, the index is -1, so the result is the whole text. A
            // delimiter at the very end gives an empty string.
            return Right(text, index + 1);
        }

        public static string Right(string text, int i) => i < 0 ? text : (i >= text.Length ? string.Empty : text.Substring(i));
    }
}
