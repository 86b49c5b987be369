using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Text helpers, and the extension methods on strings and sequences that the library calls.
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

        public static string SafeFormat(string pattern, params object[] args) => SafeFormat(null, pattern, args);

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
        public static string Pad(char c, int totalWidth, string text) => (text ?? "").PadLeft(totalWidth, c);

        public static string ToHex(byte[] bytes) => ToHex(bytes, false);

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

        public static string FirstUpper(string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);

        /// <summary>
        /// Capitalizes the first letter of every word and leaves the other letters as they are.
        /// </summary>
        public static string TitleCase(string text) =>
            text == null ? null : string.Join(" ", text.Split(' ').Select(FirstUpper));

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
        public static string Left(this string text, int length) =>
            text == null || text.Length <= length ? text : text.Substring(0, length);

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

        public static bool Contains(this string text, string value, StringComparison comparison) =>
            text != null && value != null && text.IndexOf(value, comparison) >= 0;

        /// <summary>
        /// True when the text holds any of the values, ignoring case.
        /// </summary>
        public static bool ContainsAny(this string text, params string[] values) =>
            text != null && values.Any(v => text.Contains(v, StringComparison.OrdinalIgnoreCase));

        #endregion

        #region Null or empty

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => CollectionUtil.IsNullOrEmpty(items);

        #endregion

        #region Joining sequences

        public static string FoldToDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText, string delimiter) =>
            string.Join(delimiter, items.Select(toText));

        public static string FoldToDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText, char delimiter) =>
            string.Join(delimiter.ToString(), items.Select(toText));

        public static string FoldToDelimitedList(this IEnumerable<string> items, string delimiter) =>
            string.Join(delimiter, items);

        public static string FoldToCommaDelimitedList<T>(this IEnumerable<T> items, Func<T, string> toText) =>
            items.FoldToDelimitedList(toText, ", ");

        public static string FoldToLines<T>(this IEnumerable<T> items, Func<T, string> toText) =>
            items.FoldToDelimitedList(toText, "\r\n");

        public static string FoldToLines(this IEnumerable<string> items) => items.FoldToDelimitedList("\r\n");

        /// <summary>
        /// The items' texts joined with the separator; null items show as "null".
        /// </summary>
        public static string ToList<T>(this IEnumerable<T> items, string separator) =>
            ListUtil.ToList(items, i => i == null ? "null" : i.ToString(), separator);

        public static string ToList(object[] items) => items.ToList(", ");

        public static string ToCsv(this IEnumerable<string> items) => string.Join(",", items);

        public static string ToLines(this IEnumerable<string> items) => string.Join("\r\n", items);

        #endregion

        #region Sequences and other extensions

        /// <summary>
        /// Runs the action on every item at once, unlike LINQ's lazy operators.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));
            if (action == null) throw new ArgumentNullException(nameof(action));
            foreach (var item in enumerable)
                action(item);
        }

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default(TValue);

        /// <summary>
        /// A name for the stream in messages: the file of a FileStream, else its type.
        /// </summary>
        public static string SafeFileName(this Stream stream) =>
            stream == null ? "null" : stream is FileStream file ? file.Name : stream.GetType().Name;

        /// <summary>
        /// The stream's length, or -1 when it cannot tell.
        /// </summary>
        public static long SafeGetLength(this Stream stream)
        {
            try { return stream.Length; }
            catch (NotSupportedException) { return -1; }
            catch (ObjectDisposedException) { return -1; }
        }

        /// <summary>
        /// A new array with the item added at the end.
        /// </summary>
        public static T[] Append<T>(this T[] array, T item)
        {
            var result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = item;
            return result;
        }

        /// <summary>
        /// Consecutive lists of at most batchSize items, in order.
        /// </summary>
        public static IEnumerable<List<T>> Split<T>(this List<T> list, int batchSize)
        {
            if (batchSize <= 0) throw new ArgumentOutOfRangeException(nameof(batchSize));
            for (var i = 0; i < list.Count; i += batchSize)
                yield return list.GetRange(i, Math.Min(batchSize, list.Count - i));
        }

        /// <summary>
        /// Pairs items at the same position; the shorter sequence ends the result.
        /// </summary>
        public static IEnumerable<Pair<TFirst, TSecond>> Zip<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second) =>
            first.Zip(second, (a, b) => new Pair<TFirst, TSecond>(a, b));

        public static TAccumulate Fold<T, TAccumulate>(this IEnumerable<T> items, TAccumulate seed, Func<TAccumulate, T, TAccumulate> fold) =>
            items.Aggregate(seed, fold);

        /// <summary>
        /// A stable sort by a comparison.
        /// </summary>
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> items, Comparison<T> comparison) =>
            items.OrderBy(i => i, Comparer<T>.Create(comparison));

        /// <summary>
        /// Each value that occurs more than once, with how often it occurs.
        /// </summary>
        public static IEnumerable<DuplicateValue<T>> DuplicateValues<T>(this IEnumerable<T> items) =>
            items.GroupBy(i => i).Where(g => g.Count() > 1).Select(g => new DuplicateValue<T>(g.Key, g.Count())).ToList();

        /// <summary>
        /// select(source), or the default when source is null.
        /// </summary>
        public static TResult SafeSelect<T, TResult>(this T source, Func<T, TResult> select) where T : class =>
            source == null ? default(TResult) : select(source);

        #endregion
    }

    public class DuplicateValue<T>
    {
        public DuplicateValue(T value, int count)
        {
            Value = value;
            Count = count;
        }

        public T Value { get; }
        public int Count { get; }
    }
}
