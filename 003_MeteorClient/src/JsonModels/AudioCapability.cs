/*
 * Describes audio stream parameters as optional numbers with no Validate; it appears both in
 * CaptureInput capability lists and as Configuration audio parameters.
 */
namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    public class AudioCapability
    {
        public AudioCapability()
        {
        }

        public AudioCapability(double? bitrate = default(double?), double? channels = default(double?), double? samplingFrequency = default(double?))
        {
            Bitrate = bitrate;
            Channels = channels;
            SamplingFrequency = samplingFrequency;
        }

        /// <summary>
        /// Nullable, so a field missing from JSON stays null instead of reading as zero.
        /// </summary>
        [JsonProperty(PropertyName = "bitrate")]
        public double? Bitrate { get; set; }

        [JsonProperty(PropertyName = "channels")]
        public double? Channels { get; set; }

        [JsonProperty(PropertyName = "samplingFrequency")]
        public double? SamplingFrequency { get; set; }
    }
}
