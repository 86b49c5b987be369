/*
 * Extension helpers for collections. AddRange appends any sequence to an existing collection and
 * returns that same collection for chaining. IsEmpty treats null as empty. SinglyEnumerable wraps
 * one value as a one-item sequence.
 */
using System;
using System.Collections.Generic;

namespace IxriLor.MeteorPlugin.Util
{
    public static class EnumerableUtil
    {
        public static TList AddRange<TList, TValue>(this TList destination, IEnumerable<TValue> source)
            where TList : ICollection<TValue>
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // A null source adds nothing, and the destination comes back unchanged.
            if (source == null)
            {
                return destination;
            }

            foreach (var value in source)
            {
                destination.Add(value);
            }

            return destination;
        }
        
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            IxroTia.Utilites.EnumerableUtil.ForEach(enumerable, action);
        }

        public static bool IsEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// The value is yielded once, lazily, even when it is null.
        /// </summary>
        public static IEnumerable<T> SinglyEnumerable<T>(this T value)
        {
            yield return value;
        }
    }
}
