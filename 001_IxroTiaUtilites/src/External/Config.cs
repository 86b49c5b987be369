using System;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace IxroTia.Utilites.External
{
    /// <summary>
    /// Settings read from one JSON file, for code outside the library.
    /// </summary>
    public class Config : ConfigBase
    {
        private readonly string _jsonPath;

        public Config(string jsonPath)
        {
            _jsonPath = jsonPath;
            LoadFile(jsonPath);
        }

        /// <summary>
        /// The setting named after the referenced property, or defaultValue. ConfigBase converts
        /// with Convert.ChangeType, which cannot make a Guid from text, so a Guid is parsed from
        /// the file's text here.
        /// </summary>
        public new T GetValue<T>(Expression<Func<T>> propertyExpression, T defaultValue)
        {
            if (typeof(T) != typeof(Guid))
                return base.GetValue(propertyExpression, defaultValue);

            var name = ((MemberExpression)propertyExpression.Body).Member.Name;
            var text = File.Exists(_jsonPath) ? (string)JObject.Parse(File.ReadAllText(_jsonPath))[name] : null;
            return Guid.TryParse(text, out var guid) ? (T)(object)guid : defaultValue;
        }
    }
}
