/*
 * Holds the credentials and endpoints for an application session, serialized with Json.NET under
 * camel-case names. It also records when the access key lapses, fixed at construction time.
 */
namespace MeteorClient
{
    using Newtonsoft.Json;
    using System;
    
    public class AppToken
    {
        public AppToken(string accessKey, string refreshToken, int expireIn, string simulatorId, string userInterfaceUri)
        {
            AccessKey = accessKey;
            RefreshToken = refreshToken;
            SimulatorId = simulatorId;
            ExpireIn = expireIn;
            UserInterfaceUri = userInterfaceUri;
            // Expiry is fixed from the clock at construction, with expireIn treated as seconds.
            // For example, expireIn 3600 at 12:00:00 UTC gives 13:00:00 UTC; zero gives the
            // current time and a negative value gives a time in the past.
            ExpireTimestamp = DateTime.UtcNow.AddSeconds(expireIn);
        }

        [JsonProperty(PropertyName = "accessKey")]
        public string AccessKey { get; set; }

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "expireIn")]
        public int ExpireIn { get; set; }

        [JsonProperty(PropertyName = "simulatorId")]
        public string SimulatorId { get; set; }

        [JsonProperty(PropertyName = "userInterfaceUri")]
        public string UserInterfaceUri { get; set; }

        [JsonProperty(PropertyName = "expireTimestamp")]
        public DateTime ExpireTimestamp { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "apiUrl")]
        public string ApiUrl { get; set; }
    }
}
