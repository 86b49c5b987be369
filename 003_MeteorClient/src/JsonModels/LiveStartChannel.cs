namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// A channel chosen for a capture input; sort is optional and sent as a number.
    /// </summary>
    public class LiveStartChannel
    {
        /// <summary>
        /// Initializes a new instance of the LiveStartChannel class.
        /// </summary>
        public LiveStartChannel() { }

        /// <summary>
        /// Initializes a new instance of the LiveStartChannel class.
        /// </summary>
        public LiveStartChannel(string channelId, double? sort = default(double?))
        {
            ChannelId = channelId;
            Sort = sort;
        }

        [JsonProperty(PropertyName = "channelId")]
        public string ChannelId { get; set; }

        [JsonProperty(PropertyName = "sort")]
        public double? Sort { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (ChannelId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ChannelId");
            }
        }
    }
}
