namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Body carrying a single action string; it has no validation.
    /// </summary>
    public class Payload
    {
        /// <summary>
        /// Initializes a new instance of the Payload class.
        /// </summary>
        public Payload() { }

        /// <summary>
        /// Initializes a new instance of the Payload class.
        /// </summary>
        public Payload(string action)
        {
            Action = action;
        }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
    }
}
