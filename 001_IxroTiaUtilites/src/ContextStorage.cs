using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Caching;

namespace IxroTia.Utilites
{
	/// <summary>
	/// Provides typed storage and access to the Thread's HttpContext (Items) or CallContext depending upon which is available.
	/// Since the storage is typed, you can think of this as just a static class holding a single piece of typed data for this thread.
	/// </summary>
	/// <typeparam name="T">The type of static value container we need for this thread.</typeparam>
	/// <remarks>
	/// I can't use a DictionaryBase<Type, ContextCache> (where ContextCache contains typed member variables) for this because the
	/// CallContext (and to a lesser extent the HttpContext) logic marshals the entire dictionary for each access.  The effect is that 
	/// if you have an ASP.NET page making simultaneous Async requests to ASP.NET controls each of those requests are being marshalled
	/// along with the complete HttpContext (including the complete dictionary) to get and cache a single value.  It was VERY VERY slow.
	/// </remarks>
	public static class ContextStorage<T>
	{
		private static readonly object _fakeSync = new object();
		/// <summary>
		/// Prefixing keys with the type name keeps ContextStorage&lt;A&gt; and
		/// ContextStorage&lt;B&gt; apart, even when they share a key string in the same cache or
		/// context.
		/// </summary>
		private static readonly string _uniquePrefix = typeof(T).FullName + ":";
		private static Dictionary<string, T> _fakeCache;

		#region Cache methods

		/// <remarks>Uses no sliding expiration and no absolute expiration if not found</remarks>
		public static T GetCache(string key)
		{
			T temp;
			TryGetCache(key, out temp);
			return temp;
		}
		public static bool TryGetCache(string key, out T value)
		{
			key = MakeUniqueByType(key);
			ObjectCache cache = MemoryCache.Default;
			// In Development a per-type in-process dictionary stands in for MemoryCache, so
			// expiration, priority and removal callbacks are ignored there.
			if (cache == null || ExecutionEnvironment.Development)
			{
				lock (_fakeSync)
				{
					if (FakeCache.TryGetValue(key, out value)) return true;
				}
				return false;
			}
			object val = cache.Get(key);
			if (val == null)
			{
				value = default(T);
				return false;
			}
			// A cached object of another type under the same prefixed key throws
			// InvalidCastException.
			value = (T)val;
			return true;
		}
		public static void SetCache(string key, T value, TimeSpan slidingExpiration)
		{
			SetCache(key, value, SafeNoAbsoluteExpiration, slidingExpiration, System.Runtime.Caching.CacheItemPriority.Default, null);
		}
		public static void SetCache(string key, T value, DateTime absoluteExpiration)
		{
			// Cache.NoAbsoluteExpiration is DateTime.MaxValue. Turning it into DateTimeOffset
			// could fail for offsets east of UTC, so it is mapped to the cache's own infinite
			// value first.
			if (absoluteExpiration == Cache.NoAbsoluteExpiration) absoluteExpiration = SafeNoAbsoluteExpiration;
			SetCache(key, value, absoluteExpiration, ObjectCache.NoSlidingExpiration, System.Runtime.Caching.CacheItemPriority.Default, null);
		}
		public static void SetCache(string key, T value, DateTime absoluteExpiration, TimeSpan slidingExpiration, System.Runtime.Caching.CacheItemPriority priority, CacheEntryRemovedCallback onRemoveCallback)
		{
			if (absoluteExpiration == Cache.NoAbsoluteExpiration) absoluteExpiration = SafeNoAbsoluteExpiration;
			// Storing a null-equivalent value removes the entry instead, so a cache hit never
			// returns a null placeholder.
			if (NullValue.IsNull(value))
			{
				FreeCache(key);
				return;
			}
			key = MakeUniqueByType(key);
			ObjectCache cache = MemoryCache.Default;
			if (cache == null || ExecutionEnvironment.Development)
			{
				lock (_fakeSync)
				{
					FakeCache[key] = value;
				}
			}
			else
			{
				// MemoryCache rejects a policy that sets both an absolute and a sliding
				// expiration. Callers of this overload must leave one of them at its "none" value.
				var expiration = new DateTimeOffset(absoluteExpiration);
				CacheItemPolicy policy = new CacheItemPolicy
				                             {
					                             AbsoluteExpiration = expiration,
					                             SlidingExpiration = slidingExpiration,
					                             Priority = priority,
					                             RemovedCallback = onRemoveCallback
				                             };
				cache.Set(key, value, policy);
			}
		}
		public static bool ContainsCache(string key)
		{
			key = MakeUniqueByType(key);
			ObjectCache cache = MemoryCache.Default;
			if (cache == null || ExecutionEnvironment.Development)
			{
				// Under _fakeSync, as in the Try and Set paths.
				lock (_fakeSync)
					return FakeCache.ContainsKey(key);
			}
			return cache.Contains(key);
		}
		public static void FreeCache(string key)
		{
			key = MakeUniqueByType(key);
			ObjectCache cache = MemoryCache.Default;
			if (cache == null || ExecutionEnvironment.Development)
			{
				lock (_fakeSync)
					FakeCache.Remove(key);
				return;
			}
			cache.Remove(key);
		}

		private static Dictionary<string, T> FakeCache
		{
			get
			{
				if (_fakeCache == null)
				{
					lock (_fakeSync)
					{
						if (_fakeCache == null)
						{
							_fakeCache = new Dictionary<string, T>();
						}
					}
				}
				return _fakeCache;
			}
		}
		#endregion

		#region Value methods
		public static T GetValue(string key)
		{
			key = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			// Inside an ASP.NET request values live per request in HttpContext.Items. Otherwise
			// they live in the logical CallContext of the current thread or call.
			object result = (httpContext == null ? CallContext.GetData(key) : httpContext.Items[key]);
			// A missing entry gives NullValue.ForType<T>(), so callers receive the type's null
			// representation rather than a bare null.
			if (result == null) result = NullValue.ForType<T>();
			return (T)result;
		}
		public static void SetValue(string key, T value)
		{
			if (NullValue.IsNull(value))
			{
				FreeValue(key);
				return;
			}
			key = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			if (httpContext == null)
			{
				CallContext.SetData(key, value);
			}
			else
			{
				httpContext.Items[key] = value;
			}
		}
		public static void FreeValue(string key)
		{
			key = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			if (httpContext == null)
			{
				CallContext.FreeNamedDataSlot(key);
			}
			else
			{
				httpContext.Items.Remove(key);
			}
		}
		#endregion

		#region Session/Cache Methods

		public static T GetSession(string key)
		{
			string uniqueKey = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			object result;
			if (httpContext != null && httpContext.Session != null)
			{
				result = httpContext.Session[uniqueKey];
			}
			else
			{
				// Without a session, values fall back to the shared MemoryCache, so they are
				// shared by every caller rather than held per user.
				result = GetCache(key);
			}
			if (result == null) result = NullValue.ForType<T>();
			return (T)result;
		}

		public static void SetSession(string key, T value)
		{
			//  Support NULL is setting an object to empty so this can be used to clear our our cached objects
			if (NullValue.IsNull(value))
			{
				FreeSession(key);
				return;
			}
			string uniqueKey = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			if (httpContext == null || httpContext.Session == null)
			{
				SetCache(key, value, SafeNoAbsoluteExpiration);
			}
			else
			{
				httpContext.Session[uniqueKey] = value;
			}
		}
		public static void FreeSession(string key)
		{
			string uniqueKey = MakeUniqueByType(key);
			HttpContext httpContext = HttpContext.Current;
			if (httpContext == null || httpContext.Session == null)
			{
				FreeCache(key);
			}
			else
			{
				httpContext.Session.Remove(uniqueKey);
			}
		}
		#endregion

		#region Key methods
		public static string CreateToken()
		{
			int attempts = 0;
			string token;
			do
			{
				// Tokens are base-36 forms of random ints from 100 up to int.MaxValue. Each one is
				// checked against this type's cache only, so it is not reserved until the caller
				// stores it.
				token = MathUtil.ToBase36(MathUtil.Random(100, int.MaxValue));
				if (!ContainsCache(token)) break;
			} while (attempts++ < 100000);
			if (attempts > 100000) throw new Exception(string.Format("Unable to generate token for {0} after {1} tries.", typeof(T).FullName, attempts));
			return token;
		}
		#endregion

		#region Support methods
		/// <summary>
		/// HttpRuntime.Cache seems to have a problem with absolute expirations set above some value... not documented, but seems like a year is not acceptable.
		/// </summary>
		public static DateTime SafeNoAbsoluteExpiration
		{
			get
			{
				return DateTimeUtil.ConvertFromDateTimeOffset(ObjectCache.InfiniteAbsoluteExpiration);
			}
		}
		private static string MakeUniqueByType(string key)
		{
			return _uniquePrefix + key;
		}
		#endregion
	}
}
