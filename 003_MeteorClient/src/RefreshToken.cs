/*
 * Holds an access key and its ExpireIn lifetime; unlike AppToken, it computes no expiry timestamp
 * from the clock.
 */
namespace MeteorClient
{
    using Newtonsoft.Json;

    public class RefreshToken
    {
        public RefreshToken(string accessKey, int expireIn)
        {
            AccessKey = accessKey;
            ExpireIn = expireIn;
        }

        [JsonProperty(PropertyName = "accessKey")]
        public string AccessKey { get; set; }

        [JsonProperty(PropertyName = "expireIn")]
        public int ExpireIn { get; set; }
    }
}
