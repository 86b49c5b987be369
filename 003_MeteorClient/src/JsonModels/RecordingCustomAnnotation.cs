namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// Request body of an annotation: its text at an offset in seconds from the recording start.
    /// </summary>
    public class RecordingCustomAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the RecordingCustomAnnotation class.
        /// </summary>
        public RecordingCustomAnnotation() { }

        /// <summary>
        /// Initializes a new instance of the RecordingCustomAnnotation class.
        /// </summary>
        public RecordingCustomAnnotation(string text, int offsetSeconds)
        {
            Text = text;
            OffsetSeconds = offsetSeconds;
        }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "offsetSeconds")]
        public int OffsetSeconds { get; set; }
    }
}
