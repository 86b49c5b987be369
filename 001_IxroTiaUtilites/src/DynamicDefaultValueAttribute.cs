/*
 * An attribute whose default value is computed when each attribute instance is built. The key
 * passed to the constructor is looked up in a static, process-wide map of factory functions, and
 * the matching factory produces the value. Register factories with AddOrUpdate before the
 * attribute is instantiated; otherwise the value stays null.
 */
using System;
using System.Collections.Concurrent;

namespace IxroTia.Utilites
{
	[AttributeUsage(AttributeTargets.All)]
	public class DynamicDefaultValueAttribute : System.ComponentModel.DefaultValueAttribute
	{
		private static readonly ConcurrentDictionary<string, Func<string, object>> KeyValueMap = new ConcurrentDictionary<string, Func<string, object>>();

		public DynamicDefaultValueAttribute(string key)
			: base((string)null)
		{
			// A failing factory, or a null key, is caught and written to the console, and the
			// value stays null instead of the constructor throwing.
			try
			{
				Func<string, Object> defaultValueMethod;

				if (KeyValueMap.TryGetValue(key, out defaultValueMethod))
				{
					var value = defaultValueMethod(key);
					SetValue(value);
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine("Failed to inititalize DynamicDefaultValueAttribute instance for key: {0}. {1}", key, e);
			}
		}

		public static void AddOrUpdate(string key, Func<string, object> mapper)
		{
			// The last registration wins: an existing key's factory is replaced.
			KeyValueMap.AddOrUpdate(key, mapper, (k, v) => mapper);
		}

		public static void Remove(string key)
		{
			Func<string, object> value;
			KeyValueMap.TryRemove(key, out value);
		}
	}
}
