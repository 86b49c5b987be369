namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// An error a channel reports; every field is optional.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Initializes a new instance of the Error class.
        /// </summary>
        public Error() { }

        /// <summary>
        /// Initializes a new instance of the Error class.
        /// </summary>
        public Error(string code = default(string), string message = default(string))
        {
            Code = code;
            Message = message;
        }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
