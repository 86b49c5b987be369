using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace IxroTia.Utilites
{
    public static class NonGenerricIListExtensions
    {
        /// <summary>
        /// Converts an existing non-generic IList to a typed array.
        /// This is really handy if you want to use linq on an IList.
        /// </summary>
        public static T[] ToArray<T>(this IList sourceList)
        {
            var t = new List<T>();
            // The foreach casts each item. An item of another type throws InvalidCastException,
            // and a null item throws when T is a value type.
            foreach (T o in sourceList)
            {
                t.Add(o);
            }
            return t.ToArray();
        }

        /// <summary>
        /// Converts sourceList to a string with the separator between each item
        /// </summary>
        public static string Join(this IEnumerable<string> sourceList, string seperator)
        {
            var sb = new StringBuilder();
            var first = true;

            foreach (var item in sourceList)
            {
                // Every item but the first is preceded by the separator, empty ones too. For
                // example, {"", "a"} joined with "," gives ",a". Empty input gives an empty string.
                if (!first)
                {
                    sb.Append(seperator);
                }
                first = false;
                sb.Append(item);
            }

            return sb.ToString();
        }
    } //class
}
