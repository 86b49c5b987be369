/*
 * Models one channel of a capture input: its identifier, error objects, status, stream
 * configuration and LocalRtmp details, with a check that the identifier is present.
 */
namespace MeteorClient.JsonModels
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class Channel
    {
        public Channel()
        {
        }

        public Channel(string channelId, IList<Error> errors = default(IList<Error>), string status = default(string), Configuration configuration = default(Configuration), LocalRtmp localRtmp = default(LocalRtmp))
        {
            ChannelId = channelId;
            Errors = errors;
            Status = status;
            Configuration = configuration;
            LocalRtmp = localRtmp;
        }

        [JsonProperty(PropertyName = "channelId")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Unlike the string error lists on CaptureNode and CaptureInput, these Error objects are
        /// read from JSON.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public IList<Error> Errors { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "configuration")]
        public Configuration Configuration { get; set; }

        /// <summary>
        /// JsonIgnore keeps Json.NET from reading or writing this property even though it has a
        /// JsonProperty name.
        /// </summary>
        [JsonProperty(PropertyName = "localRtmp")]
        [JsonIgnore]
        public LocalRtmp LocalRtmp { get; set; }

        public virtual void Validate()
        {
            if (ChannelId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ChannelId");
            }
        }
    }
}
