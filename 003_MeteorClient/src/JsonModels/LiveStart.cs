/*
 * Builds the JSON body for starting a live session: title, organization and capture inputs are
 * required, the rest optional. Validate walks the tree in order, checking this object, then each
 * LiveStartCaptureInput, which in turn checks each LiveStartChannel, so one call reports the first
 * missing id anywhere in the request.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class LiveStart
    {
        /// <summary>
        /// Initializes a new instance of the LiveStart class.
        /// </summary>
        public LiveStart() { }

        /// <summary>
        /// Initializes a new instance of the LiveStart class.
        /// </summary>
        public LiveStart(string title, string organizationId, IList<LiveStartCaptureInput> captureInputs, string scenarioId = default(string), string locationId = default(string), IList<string> simulatorIds = default(IList<string>), string notes = default(string))
        {
            // captureInputs is the third constructor parameter because it has no default and
            // optional parameters must come after it, even though it is assigned last here.
            Title = title;
            OrganizationId = organizationId;
            ScenarioId = scenarioId;
            LocationId = locationId;
            SimulatorIds = simulatorIds;
            Notes = notes;
            CaptureInputs = captureInputs;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "scenarioId")]
        public string ScenarioId { get; set; }

        [JsonProperty(PropertyName = "locationId")]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "simulatorIds")]
        public IList<string> SimulatorIds { get; set; }

        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }

        [JsonProperty(PropertyName = "captureInputs")]
        public IList<LiveStartCaptureInput> CaptureInputs { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (Title == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Title");
            }
            if (OrganizationId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "OrganizationId");
            }
            // Unlike the optional lists, a null CaptureInputs fails here, but an empty list passes
            // and the loop below then does nothing.
            if (CaptureInputs == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureInputs");
            }
            if (CaptureInputs != null)
            {
                // Null entries are skipped rather than rejected; for a non-null input, a null
                // CaptureInputId throws, and its Channels, when present, each need a non-null
                // ChannelId.
                foreach (var element in CaptureInputs)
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
