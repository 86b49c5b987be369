namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Height and width are doubles and may each be null independently.
    /// </summary>
    public class Resolution
    {
        /// <summary>
        /// Initializes a new instance of the Resolution class.
        /// </summary>
        public Resolution() { }

        /// <summary>
        /// Initializes a new instance of the Resolution class.
        /// </summary>
        public Resolution(double? height = default(double?), double? width = default(double?))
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
