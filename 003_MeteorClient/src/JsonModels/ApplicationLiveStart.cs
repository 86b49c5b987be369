namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Request body of /api/live/start; title and organizationId are required.
    /// </summary>
    public class ApplicationLiveStart
    {
        /// <summary>
        /// Initializes a new instance of the ApplicationLiveStart class.
        /// </summary>
        public ApplicationLiveStart() { }

        /// <summary>
        /// Initializes a new instance of the ApplicationLiveStart class.
        /// </summary>
        public ApplicationLiveStart(string title, string organizationId, string scenarioId = default(string), string simulatorId = default(string), string notes = default(string))
        {
            Title = title;
            OrganizationId = organizationId;
            ScenarioId = scenarioId;
            SimulatorId = simulatorId;
            Notes = notes;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "scenarioId")]
        public string ScenarioId { get; set; }

        [JsonProperty(PropertyName = "simulatorId")]
        public string SimulatorId { get; set; }

        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }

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
        }
    }
}
