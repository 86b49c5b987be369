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

            foreach (var item in sourceList)
            {
                // The separator depends on the builder's length, so empty leading items add none.
                // For example, {"", "a"} joined with "," gives "a". Empty input gives an empty
                // string.
                if (sb.Length > 0)
                {
                    sb.Append(seperator);
                }
                sb.Append(item);
            }

            return sb.ToString();
        }
    } //class
}
