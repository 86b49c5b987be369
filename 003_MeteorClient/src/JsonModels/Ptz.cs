namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Camera pan/tilt/zoom capability; null means the service did not say.
    /// </summary>
    public class Ptz
    {
        /// <summary>
        /// Initializes a new instance of the Ptz class.
        /// </summary>
        public Ptz() { }

        /// <summary>
        /// Initializes a new instance of the Ptz class.
        /// </summary>
        public Ptz(bool? supportMoveToLocation = default(bool?))
        {
            SupportMoveToLocation = supportMoveToLocation;
        }

        [JsonProperty(PropertyName = "supportMoveToLocation")]
        public bool? SupportMoveToLocation { get; set; }
    }
}
