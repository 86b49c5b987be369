namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// A channel's local RTMP stream; every field is optional.
    /// </summary>
    public class LocalRtmp
    {
        /// <summary>
        /// Initializes a new instance of the LocalRtmp class.
        /// </summary>
        public LocalRtmp() { }

        /// <summary>
        /// Initializes a new instance of the LocalRtmp class.
        /// </summary>
        public LocalRtmp(string url = default(string), string streamKey = default(string))
        {
            Url = url;
            StreamKey = streamKey;
        }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "streamKey")]
        public string StreamKey { get; set; }
    }
}
