using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;

namespace IxriLor.MeteorPlugin.Util
{
	/// <summary>
	/// Utilities for dealing with System.Configuration settings and access.
	/// Simplifies access and handles reporting unexpected values and converting
	/// values to the desired types.
	/// </summary>
	public static class ConfigUtil
	{
		// NameValueCollection can be null, for instance when unit tests are run
		// and a configuration file doesn't exist. We don't expect it to change,
		// so make it lazy and convert nulls into empty NameValueCollections.
		private static readonly Lazy< NameValueCollection > _appSettings = new Lazy< NameValueCollection >( GetAppSettings, LazyThreadSafetyMode.PublicationOnly );
		
		/// <summary>
		/// Any failure reading the configuration file becomes an empty collection, so every lookup
		/// then returns null and callers get their defaults.
		/// </summary>
		private static NameValueCollection GetAppSettings()
		{
			try
			{
				return ConfigurationManager.AppSettings;
			}
			catch {}
			
			return new NameValueCollection();
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, null will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		public static string GetAppSetting( string setting )
		{
			return _appSettings.Value[ setting ];
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the specified default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static string GetAppSetting( string setting, string defaultValue )
		{
			// An empty string counts as present and is returned instead of the default; only an
			// absent key falls back.
			return _appSettings.Value[ setting ] ?? defaultValue;
		}

		public static Guid GetAppSetting( string setting, Guid defaultValue )
		{
			string value = null;

			try
			{
				value = GetAppSetting( setting );

				if( value == null )
					return defaultValue;

				// Guid's constructor rejects malformed text with FormatException, which is logged
				// once and replaced by the default.
				return new Guid( value );
			}
			catch( FormatException ex )
			{
				Log.ErrorOnce( typeof( ConfigUtil ), $"Configuration setting '{setting}' has a value '{value}' which is not a Guid but should be.  Using default value {defaultValue} instead.", ex );
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static int GetAppSetting( string setting, int defaultValue )
		{
			string value = null;
			
			try
			{
				value = GetAppSetting( setting );
				
				if( value == null )
					return defaultValue;
				
				// Only FormatException is caught, so a value out of int range such as "3000000000"
				// throws OverflowException to the caller instead of returning the default.
				return int.Parse( value );
			}
			catch( FormatException ex )
			{
				Log.ErrorOnce( typeof( ConfigUtil ), $"Configuration setting '{setting}' has a value '{value}' which is not an integer but should be.  Using default value {defaultValue} instead.", ex );
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static long GetAppSetting( string setting, long defaultValue )
		{
			string value = null;
			
			try
			{
				value = GetAppSetting( setting );
				
				if( value == null )
					return defaultValue;
				
				// As with int, a value beyond long range throws OverflowException rather than
				// falling back to the default.
				return long.Parse( value );
			}
			catch( FormatException ex )
			{
				Log.ErrorOnce( typeof( ConfigUtil ), $"Configuration setting '{setting}' has a value '{value}' which is not an integer but should be.  Using default value {defaultValue} instead.", ex );
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static Enum GetEnumeratedAppSetting( string setting, Enum defaultValue )
		{
			string value = null;
			// The enum type comes from the default's runtime type, so a null default throws before
			// any setting is read.
			Type enumType = defaultValue.GetType();
			
			try
			{
				value = GetAppSetting( setting );
				
				if( value == null )
					return defaultValue;
				
				// Parsing ignores case, and a numeric string parses even when it names no defined
				// member.
				return (Enum) Enum.Parse( enumType, value, true );
			}
			catch( ArgumentException ex )
			{
				// The log lists every valid name, one per indented line, to show what the setting
				// accepts.
				Log.ErrorOnce( typeof( ConfigUtil ), $"Configuration setting '{setting}' has a value '{value}' which is not one of the expected enumerated values (below).  Using default value {defaultValue} instead.\r\n    {StringUtil.ToList( Enum.GetNames( enumType ), "\r\n    " )}", ex );
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static double GetAppSetting( string setting, double defaultValue )
		{
			string value = null;
			
			try
			{
				value = GetAppSetting( setting );
				
				if( value == null )
					return defaultValue;
				
				// double.Parse uses the current culture, so "1.5" can fail on a machine whose
				// decimal separator is a comma.
				return double.Parse( value );
			}
			catch( FormatException ex )
			{
				Log.ErrorOnce( typeof( ConfigUtil ), $"Configuration setting '{setting}' has a value '{value}' which is not a double but should be.  Using default value {defaultValue} instead.", ex );
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Return the value of a configuration setting.  If the value isn't found, the default value will be returned.
		/// </summary>
		/// <param name="setting">setting name</param>
		/// <param name="defaultValue">default value</param>
		public static bool GetAppSetting( string setting, bool defaultValue )
		{
			string value = GetAppSetting( setting );
			
			if( value == null )
				return defaultValue;
			
			switch( value.ToLower() )
			{
				// "-1" is accepted as true alongside "1", so settings written with either
				// convention read as true.
				case "true"  : case "yes" :  case "1" : case "-1" : return true;
				case "false" : case "no"  :  case "0"             : return false;
				default:
				{
					double temp;
					// Any other number is true when nonzero and false at zero, so "2" gives true
					// and "0.0" gives false; double.TryParse follows the current culture.
					if( double.TryParse( value, out temp ) )
						return Convert.ToBoolean( temp );
					
					// Unlike the typed overloads this one catches nothing; an unrecognized value
					// is logged once and the default is returned.
					Log.ErrorOnce( typeof( ConfigUtil ), "Configuration setting '{0}' has a value '{1}' which is not recognized as a boolean.  Using default value {2} instead.", setting, value, defaultValue );
					return defaultValue;
				}
			}
		}
	}
}
