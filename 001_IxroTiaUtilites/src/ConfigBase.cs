/*
 * Keeps a case-insensitive dictionary of settings that subclasses read and write through property
 * expressions, so a property's own name is its key. Settings come from flag files, whose names
 * become keys set to true, and from JSON files or strings whose object properties are merged in
 * under keys passed through ToKey. GetValue converts a stored value to the requested type on first
 * read and stores the converted value back. A value that cannot be converted is dropped and the
 * default is returned. Every access to the dictionary happens under a lock on the dictionary
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using IxroTia.Utilites.Json;
using Newtonsoft.Json;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxroTia.Utilites {
    public abstract class ConfigBase
    {
        /// <summary>
        /// Keys compare ignoring case, so a JSON key "timeout" and a property named Timeout share
        /// one entry.
        /// </summary>
        private readonly IDictionary<string, object> _settings = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// With no directory given, the root of the drive holding the .NET Framework directory is
        /// scanned, for example C:\. Each matching file, such as "enable-trace.txt", sets key
        /// "enabletrace" to true. File contents are never read.
        /// </summary>
        public void LoadFlags(string flagsDirectory = null, string pattern = "*.txt") {
            try {
				if (flagsDirectory == null) {
					flagsDirectory = Path.GetPathRoot(IoUtil.DotNetFrameworkDirectory);
				}
                lock (_settings) {
                    Directory.EnumerateFiles(flagsDirectory, pattern).ForEach(fil => _settings[ToKey(Path.GetFileNameWithoutExtension(fil))] = true);
                }
            }
            catch (Exception ex) {
                // Any failure, including a missing directory, is handed to ExceptionUtil.Rethrow
                // together with the directory and pattern as context.
                throw ExceptionUtil.Rethrow(ex, new {flagsDirectory, pattern}, "Error loading flags into configuration settings");
            }
        }

        /// <summary>
        /// Returns false for a missing file. Throws for a null path or for any extension other than
        /// .json, compared ignoring case.
        /// </summary>
        public bool LoadFile(string configPath)
        {
            if (configPath == null)
                throw new ArgumentNullException("configPath");

            if (!Path.GetExtension(configPath).Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                throw new ArgumentException("Only .json configuration files are supported.");
            
            string json;
            
            try
            {
                // The argument checks above sit outside the try, so those exceptions reach the
                // caller unwrapped. Read and parse errors below go through ExceptionUtil.Rethrow
                // with the path.
                if (!File.Exists(configPath))
                {
                    return false;
                }

                json = File.ReadAllText(configPath);

                return LoadJson(json);
            }
            catch (Exception ex)
            {
                throw ExceptionUtil.Rethrow(ex, new {configPath}, "Error loading file into configuration settings");
            }
        }

        /// <summary>
        /// Loads every path and returns true if at least one loaded. An error on one path does not
        /// stop the others. The first error is thrown only when nothing loaded: [missing.json,
        /// bad.json] throws bad.json's error, while [good.json, bad.json] returns true and the
        /// error is dropped.
        /// </summary>
        public bool LoadFiles(params string[] configPaths)
        {
            if (configPaths.IsNullOrEmpty())
                return false;
            
            var result = false;
            Exception exception = null;
            
            foreach (var path in configPaths)
            {
                try
                {
                    // LoadFile is placed before the || so short-circuiting never skips a later
                    // file once result is true.
                    result = LoadFile(path) || result;
                }
                catch (Exception ex)
                {
                    if (exception == null)
                        exception = ex;
                }
            }

            if (!result && exception != null)
                throw exception;

            return result;
        }

        public bool LoadJson(string json)
        {
            // Null or empty JSON returns false and leaves the settings untouched.
            if (json.IsNullOrEmpty())
                return false;

            object settings;

            try
            {
                // Deserializes without a target type, then merges the resulting object's
                // properties into the settings, with names passed through ToKey.
                settings = JsonConvert.DeserializeObject(json, JsonUtil.JsonSerializerSettingsWithNoPreserverRefrencesHandling);
                
                lock (_settings)
                {
                    settings.AddObjectPropertiesToDictionary(_settings, ToKey);
                }
            }
            catch (Exception ex)
            {
                // Only the first 256 characters of the JSON go into the error context, so a large
                // document is not copied into it.
                throw ExceptionUtil.Rethrow(ex, new {json = json.Substring(0, Math.Min(json.Length, 256))}, "Error loading json into configuration settings");
            }

            return true;
        }

        /// <summary>
        /// The key is the member name in the expression, so () =&gt; Timeout reads "Timeout". Any
        /// other body shape throws ArgumentException.
        /// </summary>
        protected T GetValue<T>(Expression<Func<T>> propertyExpression, T defaultValue)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException("propertyExpression");

            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
                throw new ArgumentException("The body must be a member expression");

            var key = memberExpression.Member.Name;

            var type = typeof(T);
            // A TimeSpan setting is stored as a number of seconds under the name plus "Seconds". A
            // property RetryDelay therefore reads key RetryDelaySeconds, and a stored 90 becomes
            // 1.5 minutes.
            var isTimeSpan = (type.Name == "TimeSpan");
            if (isTimeSpan)
            {
              key += "Seconds";
            }

            object result;

            lock (_settings)
            {
                // A missing or null entry returns the default and stores nothing.
                if (!_settings.TryGetValue(key, out result) || result == null)
                    return defaultValue;
            }


            // A value already of type T is returned as it is. Any other value is converted once,
            // and the result replaces the stored value, so later reads skip the conversion.
            if (!type.IsAssignableFrom(result.GetType()))
            {
                try
                {
                    result = isTimeSpan
                      ? TimeSpan.FromSeconds(Convert.ToDouble(result))
                      : Convert.ChangeType(result, Nullable.GetUnderlyingType(type) ?? type);
                    
                    lock (_settings)
                    {
                        _settings[key] = result;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(this, ex, "Value configured for setting '{0}' cannot be converted to expected type '{1}': {2}", key, type.FullName, result);
                    lock (_settings)
                    {
                        // Removing the bad value means the error is logged once. Later reads find
                        // no entry and return the default silently.
                        _settings.Remove(key);
                    }
                    return defaultValue;
                }
            }

            return (T)result;
        }

        /// <summary>
        /// Strips every character that is not an ASCII letter or digit: "max-retry_count" becomes
        /// "maxretrycount", which the case-insensitive dictionary matches to a property
        /// MaxRetryCount.
        /// </summary>
        protected string ToKey(string original) {
            return Regex.Replace(original, "[^a-zA-Z0-9]", "");
        }

        /// <summary>
        /// Stores the value as given under the bare member name. GetValue later returns it without
        /// conversion when its type already fits.
        /// </summary>
        protected void SetValue<T>(Expression<Func<T>> propertyExpression, T value)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException("propertyExpression");

            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
                throw new ArgumentException("The body must be a member expression");

            var key = memberExpression.Member.Name;

            lock (_settings)
            {
              _settings[key] = value;
            }
        }
    }
}
