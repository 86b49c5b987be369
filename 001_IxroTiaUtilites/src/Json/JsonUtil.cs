using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxroTia.Utilites.Json
{
    public static class JsonUtil
    {
        /// <summary>
        /// Reads and writes plain JSON: no $id/$ref reference handling and no type names.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettingsWithNoPreserverRefrencesHandling
        {
            get
            {
                return new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    TypeNameHandling = TypeNameHandling.None,
                    NullValueHandling = NullValueHandling.Include
                };
            }
        }

        /// <summary>
        /// Copies the top-level properties of source, parsed JSON, into target under toKey(name),
        /// replacing existing entries. JSON values become their plain .NET values; nested objects
        /// and arrays stay JSON tokens. JSON that is not an object adds nothing.
        /// </summary>
        public static void AddObjectPropertiesToDictionary(this object source, IDictionary<string, object> target, Func<string, string> toKey)
        {
            var json = source as JObject;
            if (json == null) return;
            foreach (var property in json.Properties())
            {
                var value = property.Value as JValue;
                target[toKey(property.Name)] = value != null ? value.Value : property.Value;
            }
        }
    }
}
