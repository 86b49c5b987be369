using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
    public static class EnumerableUtil
    {
        public static int[] Range(int start, int count)
        {
            // Materialises the range into a new array. A negative count throws.
            return new List<int>(Enumerable.Range(start, count)).ToArray();
        }

        public static IEnumerable<T> NCopies<T>(int n, T value)
        {
            // Lazy. Zero or negative n yields nothing, and the same instance is repeated.
            for (var i = 0; i < n; i++)
                yield return value;
        }
        public static bool ContainsAny<T>(this HashSet<T> collection, params T[] values)
        {
            return values.Any(collection.Contains);
        }
    }
}
