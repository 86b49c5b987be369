/*
 * Describes how one stream is set up: its names plus audio and video parameters, reusing the
 * capability models. Channel holds one as its configuration, and DefaultChannelConfigurations
 * holds a High and a Normal one.
 */
namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    public class Configuration
    {
        public Configuration()
        {
        }

        /// <summary>
        /// Every argument is optional, so a partly filled configuration is allowed; nothing here
        /// validates it.
        /// </summary>
        public Configuration(string streamName = default(string), string displayName = default(string), AudioCapability audioParameters = default(AudioCapability), VideoCapability videoParameters = default(VideoCapability))
        {
            StreamName = streamName;
            DisplayName = displayName;
            AudioParameters = audioParameters;
            VideoParameters = videoParameters;
        }

        [JsonProperty(PropertyName = "streamName")]
        public string StreamName { get; set; }

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "audioParameters")]
        public AudioCapability AudioParameters { get; set; }

        [JsonProperty(PropertyName = "videoParameters")]
        public VideoCapability VideoParameters { get; set; }
    }
}
