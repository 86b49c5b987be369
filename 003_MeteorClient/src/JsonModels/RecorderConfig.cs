namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Both limits are nullable, so null means the service left them out, not zero or false.
    /// </summary>
    public class RecorderConfig
    {
        /// <summary>
        /// Initializes a new instance of the RecorderConfig class.
        /// </summary>
        public RecorderConfig() { }

        /// <summary>
        /// Initializes a new instance of the RecorderConfig class.
        /// </summary>
        public RecorderConfig(double? maxInputsAllowed = default(double?), bool? usingWebcams = default(bool?))
        {
            MaxInputsAllowed = maxInputsAllowed;
            UsingWebcams = usingWebcams;
        }

        [JsonProperty(PropertyName = "maxInputsAllowed")]
        public double? MaxInputsAllowed { get; set; }

        [JsonProperty(PropertyName = "usingWebcams")]
        public bool? UsingWebcams { get; set; }
    }
}
