/*
 * Pairs two stream configurations, High and Normal, held by a capture input as its defaults;
 * either may be null, and nothing validates them.
 */
namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    public class DefaultChannelConfigurations
    {
        public DefaultChannelConfigurations()
        {
        }

        public DefaultChannelConfigurations(Configuration high = default(Configuration), Configuration normal = default(Configuration))
        {
            High = high;
            Normal = normal;
        }

        [JsonProperty(PropertyName = "high")]
        public Configuration High { get; set; }

        [JsonProperty(PropertyName = "normal")]
        public Configuration Normal { get; set; }
    }
}
