/*
 * A read-only IDictionary that always holds exactly one key/value pair. Only that key's value can
 * be replaced, through the indexer. Adding or clearing throws NotSupportedException, both Remove
 * overloads return false, and Count is always 1. Null keys and values are rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
	public class UnaryDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
		private readonly TKey _key;
		private TValue _value;

		public UnaryDictionary(TKey key, TValue value) {
			// For a value-type TKey this comparison is always false, so only reference or nullable
			// keys can trip it.
			if (key == null) {
				throw new ArgumentNullException("key", "UnaryDictionary does not support a null key.");
			}
			if (value == null) {
				throw new ArgumentNullException("value", "UnaryDictionary does not support a null value.");
			}
			_key = key;
			_value = value;
		}

		private KeyValuePair<TKey, TValue> ToKeyValuePair() {
			return new KeyValuePair<TKey, TValue>(_key, _value);
		}

		#region ICollection<KeyValuePair<TKey,TValue>> Members
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			yield return ToKeyValuePair();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public void Add(KeyValuePair<TKey, TValue> item) {
			throw new NotSupportedException("UnaryDictionary wraps a single item and cannot have additional items added.");
		}

		public void Clear() {
			throw new NotSupportedException("UnaryDictionary wraps a single item and cannot be cleared.");
		}

		public bool Contains(KeyValuePair<TKey, TValue> item) {
			// Uses default equality comparers, while ContainsKey, TryGetValue and the indexer call
			// _key.Equals. The results differ only if a type's IEquatable and object Equals
			// disagree.
			return EqualityComparer<TKey>.Default.Equals(_key, item.Key) && EqualityComparer<TValue>.Default.Equals(_value, item.Value);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			if (array == null) {
				throw new ArgumentNullException("array", "Cannot copy to a null array.");
			}
			// Example: a 3-element array accepts arrayIndex 0 to 2, and index 3 throws.
			if (array.Length == 0) {
				throw new ArgumentException("Cannot copy to an empty array.", "array");
			}
			if (arrayIndex < 0) {
				throw new ArgumentOutOfRangeException("arrayIndex", string.Format("Cannot copy value to array at negative index {0}.", arrayIndex));
			}
			if (arrayIndex >= array.Length) {
				throw new ArgumentOutOfRangeException("arrayIndex", string.Format("Cannot copy value to array at index {0} since array has only {1} elements.", arrayIndex, array.Length));
			}
			array[arrayIndex] = ToKeyValuePair();
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) {
			return false;
		}

		public int Count {
			get { return 1; }
		}

		public bool IsReadOnly {
			get { return true; }
		}
		#endregion

		#region IDictionary<TKey,TValue> Members

		public bool ContainsKey(TKey key) {
			// A null argument gives false, since the stored key is never null.
			return _key.Equals(key);
		}

		public void Add(TKey key, TValue value) {
			throw new NotSupportedException("UnaryDictionary wraps a single item and cannot have additional items added.");
		}

		public bool Remove(TKey key) {
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value) {
			if (_key.Equals(key)) {
				value = _value;
				return true;
			}

			value = default(TValue);
			return false;
		}

		public TValue this[TKey key] {
			get {
				if (_key.Equals(key)) {
					return _value;
				}

				throw new KeyNotFoundException(string.Format("UnaryDictionary contains only one item with key '{0}', not '{1}'.", _key, key));
			}
			set {
				if (_key.Equals(key)) {
					if (value == null) {
						throw new ArgumentNullException("value", "UnaryDictionary does not support a null value.");
					}

					_value = value;
				}
				else {
					// Any other key would be a second entry, so it is refused even though this is
					// only a set.
					throw new NotSupportedException("UnaryDictionary wraps a single item and cannot have additional items added.");
				}
			}
		}

		public ICollection<TKey> Keys {
			// Returns new one-element arrays, which are read-only as ICollection<T>. A later value
			// change is not reflected in an earlier Values array.
			get { return new[] { _key }; }
		}

		public ICollection<TValue> Values {
			get { return new[] { _value }; }
		}
		#endregion
	}

	public static class UnaryDictionary {
		/// <summary>
		/// Infers the type arguments, so Create("id", 5) gives a UnaryDictionary&lt;string,
		/// int&gt;.
		/// </summary>
		public static UnaryDictionary<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value) {
			return new UnaryDictionary<TKey, TValue>(key, value);
		}
	}
}
