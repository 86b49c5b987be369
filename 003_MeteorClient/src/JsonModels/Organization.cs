namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// An organization the token may act for.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// Initializes a new instance of the Organization class.
        /// </summary>
        public Organization() { }

        /// <summary>
        /// Initializes a new instance of the Organization class.
        /// </summary>
        public Organization(string organizationId = default(string), string name = default(string))
        {
            OrganizationId = organizationId;
            Name = name;
        }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
