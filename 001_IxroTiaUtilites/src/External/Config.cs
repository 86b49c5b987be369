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
        private readonly JObject _json;

        public Config(string jsonPath)
        {
            var text = File.Exists(jsonPath) ? File.ReadAllText(jsonPath) : "{}";
            LoadJson(text);
            _json = JObject.Parse(text);
        }

        /// <summary>
        /// The setting named after the referenced property, or defaultValue. ConfigBase converts
        /// with Convert.ChangeType, which cannot make a Guid from text, so a Guid is parsed from
        /// the file's text, read once when the config is made.
        /// </summary>
        public new T GetValue<T>(Expression<Func<T>> propertyExpression, T defaultValue)
        {
            if (typeof(T) != typeof(Guid))
                return base.GetValue(propertyExpression, defaultValue);

            var name = ((MemberExpression)propertyExpression.Body).Member.Name;
            var text = (string)_json.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return Guid.TryParse(text, out var guid) ? (T)(object)guid : defaultValue;
        }
    }
}
