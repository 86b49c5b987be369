/*
 * Stores a value under a key in ContextStorage for its lifetime, then puts back the earlier value
 * when disposed.
 */
namespace IxroTia.Utilites
{
	public class ContextTracker<T> : DisposableBase
	{
		private readonly string _key;
		private readonly T _previousValue;

		public ContextTracker(string key, T val)
		{
			_key = key;
			_previousValue = ContextStorage<T>.GetValue(key);
			ContextStorage<T>.SetValue(key, val);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ContextStorage<T>.SetValue(_key, _previousValue);
			}
		}
	}
}
