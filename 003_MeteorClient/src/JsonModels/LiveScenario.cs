/*
 * Models a scenario entry as listed in JSON, with its ids, title, usage flag and access list, and
 * a Validate method that requires ScenarioId and PrivateTitle.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class LiveScenario : ComboBoxListItem
    {
        /// <summary>
        /// Initializes a new instance of the LiveScenario class.
        /// </summary>
        public LiveScenario() { }

        /// <summary>
        /// Initializes a new instance of the LiveScenario class.
        /// </summary>
        public LiveScenario(string scenarioId, string privateTitle, bool inUse, IList<string> simulators = default(IList<string>), IList<string> acl = default(IList<string>))
            : base()
        {
            ScenarioId = scenarioId;
            PrivateTitle = privateTitle;
            InUse = inUse;
            Simulators = simulators;
            Acl = acl;
        }

        [JsonProperty(PropertyName = "scenarioId")]
        public string ScenarioId { get; set; }

        [JsonProperty(PropertyName = "privateTitle")]
        public string PrivateTitle { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        /// <summary>
        /// In Json.NET, JsonIgnore takes precedence over JsonProperty, so Simulators is neither
        /// written to nor read from JSON; it only holds what the constructor or a setter puts
        /// there.
        /// </summary>
        [JsonProperty(PropertyName = "simulators")]
        [JsonIgnore]
        public IList<string> Simulators { get; set; }

        [JsonProperty(PropertyName = "acl")]
        public IList<string> Acl { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // ScenarioId is tested before PrivateTitle, so when both are null the exception
            // reports ScenarioId; InUse, Simulators and Acl are not checked at all.
            if (ScenarioId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ScenarioId");
            }
            if (PrivateTitle == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PrivateTitle");
            }
        }
    }
}
