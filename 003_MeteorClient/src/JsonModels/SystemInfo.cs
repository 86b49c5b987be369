namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// The capture node's machine; every field is optional.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Initializes a new instance of the SystemInfo class.
        /// </summary>
        public SystemInfo() { }

        /// <summary>
        /// Initializes a new instance of the SystemInfo class.
        /// </summary>
        public SystemInfo(string hostname = default(string), string operatingSystem = default(string), string version = default(string))
        {
            Hostname = hostname;
            OperatingSystem = operatingSystem;
            Version = version;
        }

        [JsonProperty(PropertyName = "hostname")]
        public string Hostname { get; set; }

        [JsonProperty(PropertyName = "operatingSystem")]
        public string OperatingSystem { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
