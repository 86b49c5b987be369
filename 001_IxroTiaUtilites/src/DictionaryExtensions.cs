/*
 * Dictionary helpers: insert-or-overwrite for a concrete Dictionary, and a lookup that yields the
 * value type's default instead of throwing for a missing key.
 */
using System;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public static class DictionaryExtensions {
        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> target, TKey key, TValue value)
        {
            if (target == null) {
                throw new ArgumentNullException(nameof(target));
            }

            // Same result as target[key] = value. A null key still throws, from ContainsKey.
            if (target.ContainsKey(key)) {
                target[key] = value;
            } else {
                target.Add(key, value);
            }
        }

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            // A missing key and a stored default look the same; for int both give 0.
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
