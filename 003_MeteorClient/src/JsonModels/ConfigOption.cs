namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Key is required; default and private are JSON keywords mapped to C# names that avoid the
    /// reserved words.
    /// </summary>
    public class ConfigOption
    {
        /// <summary>
        /// Initializes a new instance of the ConfigOption class.
        /// </summary>
        public ConfigOption() { }

        /// <summary>
        /// Initializes a new instance of the ConfigOption class.
        /// </summary>
        public ConfigOption(string key, string defaultProperty = default(string), double? sort = default(double?), bool? privateProperty = default(bool?))
        {
            Key = key;
            DefaultProperty = defaultProperty;
            Sort = sort;
            PrivateProperty = privateProperty;
        }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "default")]
        public string DefaultProperty { get; set; }

        [JsonProperty(PropertyName = "sort")]
        public double? Sort { get; set; }

        [JsonProperty(PropertyName = "private")]
        public bool? PrivateProperty { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (Key == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Key");
            }
        }
    }
}
