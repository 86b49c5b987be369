namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Height and width are doubles and may each be null independently.
    /// </summary>
    public class VideoCapability
    {
        /// <summary>
        /// Initializes a new instance of the VideoCapability class.
        /// </summary>
        public VideoCapability() { }

        /// <summary>
        /// Initializes a new instance of the VideoCapability class.
        /// </summary>
        public VideoCapability(double? height = default(double?), double? width = default(double?))
        {
            Height = height;
            Width = width;
        }

        [JsonProperty(PropertyName = "height")]
        public double? Height { get; set; }

        [JsonProperty(PropertyName = "width")]
        public double? Width { get; set; }
    }
}
