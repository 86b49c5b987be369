namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// One capture input in a start request, with the channels to record from it.
    /// </summary>
    public class LiveStartCaptureInput
    {
        /// <summary>
        /// Initializes a new instance of the LiveStartCaptureInput class.
        /// </summary>
        public LiveStartCaptureInput() { }

        /// <summary>
        /// Initializes a new instance of the LiveStartCaptureInput class.
        /// </summary>
        public LiveStartCaptureInput(string captureInputId, IList<LiveStartChannel> channels = default(IList<LiveStartChannel>))
        {
            CaptureInputId = captureInputId;
            Channels = channels;
        }

        [JsonProperty(PropertyName = "captureInputId")]
        public string CaptureInputId { get; set; }

        [JsonProperty(PropertyName = "channels")]
        public IList<LiveStartChannel> Channels { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (CaptureInputId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureInputId");
            }
            if (Channels != null)
            {
                foreach (var element in Channels)
                {
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
        }
    }
}
