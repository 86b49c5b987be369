/*
 * Models one input on a capture node: its status strings, the audio and video capabilities it
 * offers, its channels, and optional Ptz and default channel settings. CaptureNode.Validate calls
 * Validate here for each input, and this in turn validates each channel. A single call on a node
 * therefore checks the whole tree below it, and a missing identifier anywhere in it throws.
 */
namespace MeteorClient.JsonModels
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class CaptureInput
    {
        public CaptureInput()
        {
        }

        public CaptureInput(string captureInputId, double? sort = default(double?), string videoStatus = default(string), string audioStatus = default(string), IList<AudioCapability> audioCapabilities = default(IList<AudioCapability>), IList<VideoCapability> videoCapabilities = default(IList<VideoCapability>), IList<Channel> channels = default(IList<Channel>), IList<string> errors = default(IList<string>), Ptz ptz = default(Ptz), DefaultChannelConfigurations defaultChannelConfigurations = default(DefaultChannelConfigurations))
        {
            CaptureInputId = captureInputId;
            Sort = sort;
            VideoStatus = videoStatus;
            AudioStatus = audioStatus;
            AudioCapabilities = audioCapabilities;
            VideoCapabilities = videoCapabilities;
            Channels = channels;
            Errors = errors;
            Ptz = ptz;
            DefaultChannelConfigurations = defaultChannelConfigurations;
        }

        [JsonProperty(PropertyName = "captureInputId")]
        public string CaptureInputId { get; set; }

        /// <summary>
        /// Nullable double, so an input without a sort value keeps null instead of 0.
        /// </summary>
        [JsonProperty(PropertyName = "sort")]
        public double? Sort { get; set; }

        [JsonProperty(PropertyName = "videoStatus")]
        public string VideoStatus { get; set; }

        [JsonProperty(PropertyName = "audioStatus")]
        public string AudioStatus { get; set; }

        [JsonProperty(PropertyName = "audioCapabilities")]
        public IList<AudioCapability> AudioCapabilities { get; set; }

        [JsonProperty(PropertyName = "videoCapabilities")]
        public IList<VideoCapability> VideoCapabilities { get; set; }

        [JsonProperty(PropertyName = "channels")]
        public IList<Channel> Channels { get; set; }

        /// <summary>
        /// In Json.NET, JsonIgnore wins over JsonProperty, so this list is neither read from JSON
        /// nor written to it and holds only what code assigns.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        [JsonIgnore]
        public IList<string> Errors { get; set; }

        [JsonProperty(PropertyName = "ptz")]
        public Ptz Ptz { get; set; }

        [JsonProperty(PropertyName = "defaultChannelConfigurations")]
        public DefaultChannelConfigurations DefaultChannelConfigurations { get; set; }

        public virtual void Validate()
        {
            if (CaptureInputId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureInputId");
            }
            // Channels may be null or contain null entries, and both are skipped. The first
            // channel with a null ChannelId stops validation with an exception.
            if (Channels != null)
            {
                foreach (var element in Channels)
                {
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
        }
    }
}
