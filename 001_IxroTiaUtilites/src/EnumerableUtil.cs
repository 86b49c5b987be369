using System;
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
        public static IEnumerable<Pair<TFirst, TSecond>> Zip<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second)
        {
            return first.Zip(second, (a, b) => new Pair<TFirst, TSecond>(a, b));
        }

        public static TAccumulate Fold<T, TAccumulate>(this IEnumerable<T> items, TAccumulate seed, Func<TAccumulate, T, TAccumulate> fold)
        {
            return items.Aggregate(seed, fold);
        }

        /// <summary>
        /// A stable sort by a comparison.
        /// </summary>
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> items, Comparison<T> comparison)
        {
            return items.OrderBy(i => i, Comparer<T>.Create(comparison));
        }

        /// <summary>
        /// Each value that occurs more than once, with how often it occurs.
        /// </summary>
        public static IEnumerable<DuplicateValue<T>> DuplicateValues<T>(this IEnumerable<T> items)
        {
            return items.GroupBy(i => i).Where(g => g.Count() > 1).Select(g => new DuplicateValue<T>(g.Key, g.Count())).ToList();
        }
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
