using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
    public static class CollectionUtil
    {
        public static bool IsNullOrEmpty(IEnumerable collection) => collection == null || !collection.GetEnumerator().MoveNext();

        /// <summary>
        /// The items of a that are not in b, in a's order.
        /// </summary>
        public static IEnumerable<T> FindANotInB<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            var inB = new HashSet<T>(b);
            return a.Where(item => !inB.Contains(item)).ToList();
        }
    }
}
