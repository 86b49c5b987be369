using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxroTia.Utilites.Json
{
    public static class JsonUtil
    {
        /// <summary>
        /// Reads and writes plain JSON: no $id/$ref reference handling and no type names.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettingsWithNoPreserverRefrencesHandling => new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Include
        };

        /// <summary>
        /// Copies the top-level properties of source (a parsed JSON object or any other object)
        /// into target under toKey(name), replacing existing entries. JSON values become their
        /// plain .NET values; nested objects and arrays stay JSON tokens. JSON that is not an
        /// object adds nothing.
        /// </summary>
        public static void AddObjectPropertiesToDictionary(this object source, IDictionary<string, object> target, Func<string, string> toKey)
        {
            if (source == null) return;
            if (source is JObject json)
            {
                foreach (var property in json.Properties())
                    target[toKey(property.Name)] = property.Value is JValue value ? value.Value : property.Value;
                return;
            }
            if (source is JToken) return;
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                    target[toKey(property.Name)] = property.GetValue(source, null);
            }
        }
    }
}
