/*
 * Writes a collection to Trace as one comma-separated line and returns the same instance, so a
 * Dump can sit inside a query chain; a null source writes "null" and returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxroTia.Utilites
{
    public static class TraceExtensions
    {
        public static Dictionary<TKey, TValue> Dump<TKey, TValue>(this Dictionary<TKey, TValue> source)
        {
            if (source == null)
            {
                Trace.WriteLine("null");
                return null;
            }
            
            // Each pair shows as (key, value): keys 1 and 2 mapped to a and b give "(1, a), (2,
            // b)".
            string s = string.Join(
                ", ",
                source.Select(r => string.Format("({0}, {1})", r.Key, r.Value)));
            Trace.WriteLine(s);

            return source;
        }

        public static IOrderedEnumerable<T> Dump<T>(this IOrderedEnumerable<T> source, Func<T, string> toString = null)
        {
            // Returned as IOrderedEnumerable so ThenBy can still follow.
            Dump((IEnumerable<T>)source, toString);
            return source;
        }

        public static IEnumerable<T> Dump<T>(this IEnumerable<T> source, Func<T, string> toString = null)
        {
            if (source == null)
            {
                Trace.WriteLine("null");
                return null;
            }
            
            // Enumerates the source here, so a lazy sequence runs again when the caller enumerates
            // the returned value; without toString a null element throws.
            string line = string.Join(", ", source.Select(s => toString == null ? s.ToString() : toString(s)));
            Trace.WriteLine(line);
            
            return source;
        }
    }
}
