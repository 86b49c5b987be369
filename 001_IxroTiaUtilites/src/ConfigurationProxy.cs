/*
 * Resolves app settings, connection strings and a Configuration object once, lazily, from the
 * first config file it finds, and serves typed lookups over them. The AppSettings and
 * ConnectionStrings getters and GetNameValueSectionImpl call Initialize when their field is still
 * null. Initialize and GetNameValueSection share one lock. App settings live in a case-insensitive
 * dictionary that the getters read and convert, falling back to the caller's default on a missing
 * or unparsable value. LoadConfiguration and the Configuration setter let a caller load or install
 * another file, and name/value sections are parsed from the stored Configuration's raw XML and
 * cached per name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Collections.Specialized;
using System.Linq;
using System.IO;


namespace IxroTia.Utilites
{
	/// <summary>
	/// Proxy class that can be configured to read configuration settings from alternate sources.
	/// </summary>  
	public static class ConfigurationProxy
	{
		#region Fields
		/// <summary>
		/// Guards both first-time loading and the section cache, so two threads cannot interleave
		/// while filling either one.
		/// </summary>
		private static readonly object _initializeLock = new object();
		/// <summary>
		/// Keys compare with InvariantCultureIgnoreCase, so "Timeout" and "timeout" are one
		/// setting.
		/// </summary>
		private static Dictionary<string, string> _appSettings;
		private static ConnectionStringSettingsCollection _connectionStrings;
		/// <summary>
		/// The config file we found to store the settings in
		/// </summary>
		private static Configuration _configuration;
		/// <summary>
		/// Cached configs if configuration section is Name/Value Sections.
		/// </summary>
		private static IDictionary<string, NameValueCollection> _nameValueSectionCache;
		
		#endregion

		#region Initialize
		/// <summary>
		/// Searches in this order: Web.config in the base directory, then the executable path plus
		/// ".config", then a Web.config located by IoUtil.FindFilePath, then the default
		/// ConfigurationManager settings. Each path that completes leaves _configuration non-null,
		/// so later calls return early.
		/// </summary>
		private static void Initialize()
		{
			lock (_initializeLock)
			{
				// Rechecked inside the lock, so a thread that waited here does not load a second
				// time.
				if (_configuration != null) return;
				//	Use Web.config file if it exists - means we're a unit test running through a web site
				string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.config");
				if (File.Exists(configFile))
				{
					SetAppSettings(System.Web.Configuration.WebConfigurationManager.AppSettings);
					_connectionStrings = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
					_configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(null);
				}
				//	Otherwise, Use <exe>.config file if it exists
				else if (ExecutionEnvironment.ExeFullPath != null)
				{
					// If this file is absent nothing is set, and the null check below continues
					// the search.
					configFile = ExecutionEnvironment.ExeFullPath + ".config";
					if (File.Exists(configFile))
					{
						SetAppSettings(ConfigurationManager.AppSettings);
						_connectionStrings = ConfigurationManager.ConnectionStrings;
						_configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
					}
				}
				//	Otherwise, try to find Web.config... if it exists
				if (_configuration == null)
				{
					// A failure while searching is written to the console and treated as not
					// found, so loading falls through to the defaults instead of throwing.
					try
					{
						configFile = IoUtil.FindFilePath("Web.config", false);
					}
					catch (Exception e)
					{
						Console.WriteLine(e);
						configFile = null;
					}
					if (configFile == null || !File.Exists(configFile))
					{
						Console.WriteLine("Couldn't find any config file. Using default configuration settings.");
						SetAppSettings(ConfigurationManager.AppSettings);
						_connectionStrings = ConfigurationManager.ConnectionStrings;
						_configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
					}
					else
					{
						// On this path the settings come only from LoadConfiguration.
						// WebConfigurationManager is not consulted.
						_configuration = LoadConfiguration(configFile);
					}
				}
			}
		}

		/// <summary>
		/// Merges the file's app settings into the shared dictionary and its connection strings
		/// into the shared collection. It returns the Configuration without storing it, so pass the
		/// result to the Configuration setter to make GetNameValueSection read from that file.
		/// Throws ArgumentException when the file does not exist.
		/// </summary>
		public static Configuration LoadConfiguration(string path)
		{
			if (!File.Exists(path)) throw new ArgumentException("The specified path does not exist: " + path);
			var map = new ExeConfigurationFileMap {ExeConfigFilename = path};
			var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
			// Merges into the existing settings. Keys defined in this file overwrite earlier
			// values, and all other keys are kept.
			SetAppSettings(configuration.AppSettings.Settings);
			//	Because Configuration stores String[] with directory paths the ASP.NET host is trying to protect, we can't get the Connection Strings out of the config files.
			//	Instead, if we have a connection string from the CWD, we're going to use that, otherwise, save the one we just loaded
			if (_connectionStrings == null)
			{
				_connectionStrings = configuration.ConnectionStrings.ConnectionStrings;
			}
			else
			{
				// The default ConfigurationManager's collection is read-only: merge into a copy of it.
				if (_connectionStrings.IsReadOnly())
				{
					// Each entry is rebuilt from its name, connection string and provider so that
					// the copy can be added to.
					var copy = new ConnectionStringSettingsCollection();
					_connectionStrings.Cast<ConnectionStringSettings>().ForEach(c => copy.Add(new ConnectionStringSettings(c.Name, c.ConnectionString, c.ProviderName)));
					_connectionStrings = copy;
				}
				// ReSharper disable once AccessToModifiedClosure
				configuration.ConnectionStrings.ConnectionStrings.Cast<ConnectionStringSettings>().ForEach(_connectionStrings.Add);
			}
			//	Log the configuration file path to the console (aka nunit-agent.exe.err file in bin/logs
			Console.WriteLine("Found configuration file at " + path);
			Log.Info(typeof(ConfigurationProxy), "Found configuration file at " + path);
			return configuration;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Use this method to change the config file based upon some condition (hostname, cli, etc.) typically done before using the container
		/// </summary>
		public static Configuration Configuration
		{
			// Write-only. It replaces app settings, connection strings and the file that
			// GetNameValueSection reads sections from, so Initialize no longer runs.
			set
			{
				// This overload of SetAppSettings merges, so keys loaded earlier that this
				// configuration lacks stay readable.
				SetAppSettings(value.AppSettings.Settings);
				_connectionStrings = value.ConnectionStrings.ConnectionStrings;
				_configuration = value;
			}
		}

		/// <summary>
		/// Creates the dictionary only on first use, then overwrites matching keys and keeps the
		/// rest. Example: existing {a=1, b=2} plus a section holding {B=3} gives {a=1, b=3}, and
		/// the stored key keeps its original casing "b".
		/// </summary>
		private static void SetAppSettings(KeyValueConfigurationCollection section)
		{
			if (section == null) throw new ArgumentNullException("section");
			if (_appSettings == null) _appSettings = new Dictionary<string, string>(section.Count, StringComparer.InvariantCultureIgnoreCase);
			foreach (string key in section.AllKeys)
			{
				_appSettings[key] = section[key].Value;
			}
		}

		/// <summary>
		/// Unlike the overload above, this one builds a fresh dictionary and replaces the shared
		/// one, so any keys loaded before are dropped.
		/// </summary>
		private static void SetAppSettings(NameValueCollection source)
		{
			if (source == null) throw new ArgumentNullException("source");
			var settings = new Dictionary<string, string>(source.Count, StringComparer.InvariantCultureIgnoreCase);
			foreach (string key in source.AllKeys)
			{
				settings[key] = source[key];
			}
			_appSettings = settings;
		}

		public static Dictionary<string, string> AppSettings
		{
			get
			{
				// Only the first read triggers Initialize. Later reads return the field as it
				// stands at that moment.
				if (_appSettings == null) Initialize();
				return _appSettings;
			}
		}

		public static ConnectionStringSettingsCollection ConnectionStrings
		{
			get
			{
				if (_connectionStrings == null) Initialize();
				return _connectionStrings;
			}
		}
		#endregion
		
		#region Public Methods
		//  Same logic as Castle.Facilities.CoolStorage.Helpers.ConfigurationFileHelper.GetNameValueSection()
		public static NameValueCollection GetNameValueSection(string sectionName)
		{
			// A missing section is cached as null, so a section added later is never seen.
			lock (_initializeLock)
			{
				if (_nameValueSectionCache == null) _nameValueSectionCache = new Dictionary<string, NameValueCollection>();
				NameValueCollection result;
				if (!_nameValueSectionCache.TryGetValue(sectionName, out result))
				{
					// Runs under the lock, so concurrent first requests for the same name parse
					// the section only once.
					result = GetNameValueSectionImpl(sectionName);
					_nameValueSectionCache[sectionName] = result;
				}
				return result;
			}
		}
		/// <summary>
		/// Keeps every add element, at any depth, that has both a key and a value attribute, in
		/// document order. Example: add key=a value=1, add key=a value=2, add key=b gives "a" with
		/// both values, so the indexer returns "1,2", and no "b". Returns null when the section is
		/// absent.
		/// </summary>
		private static NameValueCollection GetNameValueSectionImpl(string sectionName)
		{
			// Skipped when the setter or an earlier Initialize has already supplied a
			// Configuration.
			if (_configuration == null) Initialize();
			ConfigurationSection configSection = _configuration.GetSection(sectionName);
			if (configSection == null) return null;
			// The current framework does not support custom configuration types
			// If we find one, we need to manually parse it.
			var collection = new NameValueCollection();
			// Use LINQ to create the NameValueCollection from the config file 
			var config = System.Xml.Linq.XElement.Parse(configSection.SectionInformation.GetRawXml());
			var setting = from e in config.Descendants("add")
			              let k = e.Attribute("key")
			              let v = e.Attribute("value")
			              where k != null && v != null
			              select new {key = k.Value, value = v.Value};
			setting.ForEach(item => collection.Add(item.key, item.value));
			return collection;
		}
		#endregion

		#region Getters
		public static string GetAppSetting(string setting)
		{
			string value;
			// A missing key gives null.
			return AppSettings.TryGetValue(setting, out value) ? value : null;
		}
		public static string GetAppSetting(string setting, string defaultValue)
		{
			string value;
			return AppSettings.TryGetValue(setting, out value) ? value : defaultValue;
		}

		public static Guid GetAppSetting(string setting, Guid defaultValue)
		{
			string configSetting;
			// A missing key returns the default without logging. Only a present but malformed
			// value is logged.
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			try
			{
				// Only FormatException falls back to the default. Any other exception from the
				// constructor reaches the caller.
				return new Guid(configSetting);
			}
			catch (FormatException e)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), string.Format("Configuration setting '{0}' has a value '{1}' which is not a Guid but should be.  Using default value {2} instead.", setting, configSetting, defaultValue), e);
				return defaultValue;
			}
		}
		
		public static int GetAppSetting(string setting, int defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			try
			{
				// Only FormatException is caught, so a value outside the int range raises
				// OverflowException to the caller.
				return int.Parse(configSetting);
			}
			catch (FormatException e)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), string.Format("Configuration setting '{0}' has a value '{1}' which is not an integer but should be.  Using default value {2} instead.", setting, configSetting, defaultValue), e);
				return defaultValue;
			}
		}

		public static long GetAppSetting(string setting, long defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			try
			{
				// As with int, a value outside the long range is not caught here.
				return Int64.Parse(configSetting);
			}
			catch (FormatException e)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), string.Format("Configuration setting '{0}' has a value '{1}' which is not an integer but should be.  Using default value {2} instead.", setting, configSetting, defaultValue), e);
				return defaultValue;
			}
		}

		public static Enum GetEnumeratedAppSetting(string setting, Enum defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			// The enum type comes from defaultValue's runtime type, so defaultValue must not be
			// null once the key is found.
			Type enumType = defaultValue.GetType();
			try
			{
				// Enum.Parse also accepts comma-separated names and numeric strings, including
				// numbers that match no defined member.
				return (Enum) Enum.Parse(enumType, configSetting, ignoreCase: true);
			}
			catch (ArgumentException e)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), string.Format("Configuration setting '{0}' has a value '{1}' which is not one of the expected enumerated values (below).  Using default value {2} instead.\r\n    {3}", setting, configSetting, defaultValue, ListUtil.ToList(Enum.GetNames(enumType), "\r\n    ")), e);
				return defaultValue;
			}
		}

		public static double GetAppSetting(string setting, double defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			try
			{
				// Double.Parse uses the current culture, so "1.5" can fail to parse where the
				// decimal separator is a comma.
				return Double.Parse(configSetting);
			}
			catch (FormatException e)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), string.Format("Configuration setting '{0}' has a value '{1}' which is not a double but should be.  Using default value {2} instead.", setting, configSetting, defaultValue), e);
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Bounds are inclusive, and the default itself is not checked against them. Example: with
		/// min 0 and max 1, "1.5" is logged and gives the default, while "1" is returned. A
		/// malformed value has already become the default before this check.
		/// </summary>
		public static double GetAppSetting(string setting, double defaultValue, double minValue, double maxValue)
		{
			double result = GetAppSetting(setting, defaultValue);
			if (result < minValue || result > maxValue)
			{
				Log.ErrorOnce(typeof (ConfigurationProxy), "Configuration setting '{0}' has a value {1} which is not between expected range {2} and {3}.  Using default value {4} instead.", setting, result, minValue, maxValue, defaultValue);
				return defaultValue;
			}
			return result;
		}
		
		public static bool GetAppSetting(string setting, bool defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			// ToLower uses the current culture. Example: "Yes" and "-1" both give true.
			switch (configSetting.ToLower())
			{
				case "true":
				case "yes":
				case "1":
				case "-1":
					return true;
				case "false":
				case "no":
				case "0":
					return false;
			}
			double number;
			// Any other number counts as true when nonzero. "2" and "0.5" give true, and "0.0"
			// gives false.
			if (Double.TryParse(configSetting, out number)) return Convert.ToBoolean(number);

			Log.ErrorOnce(typeof (ConfigurationProxy), "Configuration setting '{0}' has a value '{1}' which is not recognized as a boolean.  Using default value {2} instead.", setting, configSetting, defaultValue);
			return defaultValue;
		}
		
		/// <summary>
		/// Uses the same inclusive range rule as the double overload.
		/// </summary>
		public static int GetAppSetting(string setting, int defaultValue, int minValue, int maxValue)
		{
			int result = GetAppSetting(setting, defaultValue);
			if (result < minValue || result > maxValue)
			{
				Log.ErrorOnce(typeof (ConfigurationProxy), "Configuration setting '{0}' has a value {1} which is not between expected range {2} and {3}.  Using default value {4} instead.", setting, result, minValue, maxValue, defaultValue);
				return defaultValue;
			}
			return result;
		}

		public static long GetAppSetting(string setting, long defaultValue, long minValue, long maxValue)
		{
			long result = GetAppSetting(setting, defaultValue);
			if (result < minValue || result > maxValue)
			{
				Log.ErrorOnce(typeof(ConfigurationProxy), "Configuration setting '{0}' has a value {1} which is not between expected range {2} and {3}.  Using default value {4} instead.", setting, result, minValue, maxValue, defaultValue);
				return defaultValue;
			}
			return result;
		}
		
		public static TimeSpan GetAppSetting(string setting, TimeSpan defaultValue)
		{
			string configSetting;
			if (!AppSettings.TryGetValue(setting, out configSetting)) return defaultValue;
			TimeSpan val;
			// A parse failure returns the default silently, with no log. A bare integer parses as
			// days, so "5" is five days and "00:05:00" is five minutes.
			if (TimeSpan.TryParse(configSetting, out val)) return val;
			return defaultValue;

		}
		#endregion
	}
}
