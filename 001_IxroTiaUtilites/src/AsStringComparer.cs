using System.Collections.Generic;


namespace IxroTia.Utilites
{
	/// <summary>
	/// An extension class that allows you to implement comparisons between classes that both properly implement a ToString().  This
	/// is important when caching classes that are cloned via protobuf.net and you can no longer get a reference to the key for comparison.  Be aware
	/// that ToString can get expensive especially for composite classes!  You should probably cache any composite classes used as keys.  You can do this
	/// via the ConcurrentDictionary or using the MemoryCacheStringWrapper which will automatically cache the result of a ToString.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class AsStringComparer<T> : IEqualityComparer<T>
	{
		/// <summary>
		/// Determines whether the specified objects are equal.
		/// </summary>
		/// <param name="x">The first object of type <paramref name="T"/> to compare.</param>
		/// <param name="y">The second object of type <paramref name="T"/> to compare.</param>
		/// <returns>
		/// true if the specified objects are equal; otherwise, false.
		/// </returns>
		public bool Equals(T x, T y)
		{
			// The same reference, or two nulls, is equal without calling ToString.
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;
			// Ordinal string equality. ToString must differ between distinct keys. With the
			// default object ToString, all instances of a type are equal.
			return x.ToString() == y.ToString();
		}

		/// <summary>
		/// Returns a hash code for the specified object.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
		/// <returns>
		/// A hash code for the specified object.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">The type of <paramref name="T"/> is a reference type and <paramref name="obj"/> is null.</exception>
		public int GetHashCode(T obj)
		{
			// Equal strings give equal hashes, which keeps this consistent with Equals. Null
			// hashes to 0 instead of throwing.
			return obj != null ? obj.ToString().GetHashCode() : 0; //<--Really poor GetHash but string GetHash should end up being good
		}
	}
}
