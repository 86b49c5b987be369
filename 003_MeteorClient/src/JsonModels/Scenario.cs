/*
 * Models a full scenario record in JSON, including its owner ids, titles, timestamps, retention
 * setting and the id lists that link it to courses, objectives, simulators, annotations, assets
 * and roles. Validate enforces five non-null fields and a lower bound on RecordingDeletionDays;
 * the other properties, including every optional list, pass unchecked.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System;

    public class Scenario
    {
        /// <summary>
        /// Initializes a new instance of the Scenario class.
        /// </summary>
        public Scenario() { }

        /// <summary>
        /// Initializes a new instance of the Scenario class.
        /// </summary>
        public Scenario(string scenarioId, string clientId, string organizationId, double recordingDeletionDays, string privateTitle, bool active, bool inUse, IList<string> acl, string originatingScenarioId = default(string), string publicTitle = default(string), string overview = default(string), DateTime? createdTs = default(DateTime?), DateTime? updatedTs = default(DateTime?), object organization = default(object), IList<string> courseItems = default(IList<string>), IList<string> learningObjectives = default(IList<string>), IList<string> simulators = default(IList<string>), string simulatorId = default(string), IList<string> scenarioAnnotations = default(IList<string>), IList<string> assets = default(IList<string>), IList<string> roles = default(IList<string>))
        {
            // Required parameters come first and optional ones with defaults follow, so the
            // assignment order here does not match the parameter list; acl is required even though
            // the other lists are optional.
            ScenarioId = scenarioId;
            ClientId = clientId;
            OriginatingScenarioId = originatingScenarioId;
            OrganizationId = organizationId;
            RecordingDeletionDays = recordingDeletionDays;
            PrivateTitle = privateTitle;
            PublicTitle = publicTitle;
            Overview = overview;
            CreatedTs = createdTs;
            UpdatedTs = updatedTs;
            Active = active;
            Organization = organization;
            CourseItems = courseItems;
            InUse = inUse;
            Acl = acl;
            LearningObjectives = learningObjectives;
            Simulators = simulators;
            SimulatorId = simulatorId;
            ScenarioAnnotations = scenarioAnnotations;
            Assets = assets;
            Roles = roles;
        }

        [JsonProperty(PropertyName = "scenarioId")]
        public string ScenarioId { get; set; }

        [JsonProperty(PropertyName = "clientId")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "originatingScenarioId")]
        public string OriginatingScenarioId { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// A non-nullable double, so a JSON body that omits recordingDeletionDays deserializes to
        /// 0, which passes the minimum check in Validate.
        /// </summary>
        [JsonProperty(PropertyName = "recordingDeletionDays")]
        public double RecordingDeletionDays { get; set; }

        [JsonProperty(PropertyName = "privateTitle")]
        public string PrivateTitle { get; set; }

        [JsonProperty(PropertyName = "publicTitle")]
        public string PublicTitle { get; set; }

        [JsonProperty(PropertyName = "overview")]
        public string Overview { get; set; }

        /// <summary>
        /// Both timestamps use DateJsonConverter from Microsoft.Rest.Serialization rather than
        /// Json.NET's default date handling, matching StartTs and EndTs in LiveSession.
        /// </summary>
        [JsonConverter(typeof(DateJsonConverter))]
        [JsonProperty(PropertyName = "createdTs")]
        public DateTime? CreatedTs { get; set; }

        [JsonConverter(typeof(DateJsonConverter))]
        [JsonProperty(PropertyName = "updatedTs")]
        public DateTime? UpdatedTs { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// Typed as object, so the nested organization is kept as a JToken, while OrganizationId
        /// carries the id that Validate requires.
        /// </summary>
        [JsonProperty(PropertyName = "organization")]
        public object Organization { get; set; }

        [JsonProperty(PropertyName = "courseItems")]
        public IList<string> CourseItems { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        [JsonProperty(PropertyName = "acl")]
        public IList<string> Acl { get; set; }

        [JsonProperty(PropertyName = "learningObjectives")]
        public IList<string> LearningObjectives { get; set; }

        /// <summary>
        /// Scenario has both a Simulators list and a single SimulatorId; Validate checks neither.
        /// </summary>
        [JsonProperty(PropertyName = "simulators")]
        public IList<string> Simulators { get; set; }

        [JsonProperty(PropertyName = "simulatorId")]
        public string SimulatorId { get; set; }

        [JsonProperty(PropertyName = "scenarioAnnotations")]
        public IList<string> ScenarioAnnotations { get; set; }

        [JsonProperty(PropertyName = "assets")]
        public IList<string> Assets { get; set; }

        /// <summary>
        /// Here Roles is a list of strings, unlike LiveSession.Roles, which holds Role objects that
        /// get validated.
        /// </summary>
        [JsonProperty(PropertyName = "roles")]
        public IList<string> Roles { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // Null checks run before the range check and stop at the first failure, so a scenario
            // with a null ScenarioId and RecordingDeletionDays of -1 reports ScenarioId.
            if (ScenarioId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ScenarioId");
            }
            if (ClientId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ClientId");
            }
            if (OrganizationId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "OrganizationId");
            }
            if (PrivateTitle == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PrivateTitle");
            }
            // Acl must be non-null, but an empty list passes.
            if (Acl == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Acl");
            }
            // InclusiveMinimum with 0 means 0 itself is allowed: -1 throws, while 0 and 0.5 pass,
            // since the value is a double and fractions are not rejected.
            if (RecordingDeletionDays < 0)
            {
                throw new ValidationException(ValidationRules.InclusiveMinimum, "RecordingDeletionDays", 0);
            }
        }
    }
}
