/*
 * Carries the result of starting a live session: the session identifier and whether recording is
 * on, with a check that the identifier is present.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class ApplicationLiveStartResponse
    {
        public ApplicationLiveStartResponse()
        {
        }

        public ApplicationLiveStartResponse(string sessionId, bool isRecording)
        {
            SessionId = sessionId;
            IsRecording = isRecording;
        }

        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }

        [JsonProperty(PropertyName = "isRecording")]
        public bool IsRecording { get; set; }

        public virtual void Validate()
        {
            // Only SessionId is required; IsRecording is a plain bool, so a missing field reads as
            // false.
            if (SessionId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "SessionId");
            }
        }
    }
}
