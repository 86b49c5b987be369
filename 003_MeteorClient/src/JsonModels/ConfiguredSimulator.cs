/*
 * Models a simulator as configured for a client: its external identifier, name, active flag,
 * configuration options and simulator model. Validate checks four required strings, then delegates
 * to ConfigOption.Validate and SimulatorModel.Validate for the nested items.
 */
namespace MeteorClient.JsonModels
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class ConfiguredSimulator
    {
        public ConfiguredSimulator()
        {
        }

        /// <summary>
        /// The constructor does not check its arguments; null values for the required strings are
        /// accepted here and fail only when Validate runs.
        /// </summary>
        public ConfiguredSimulator(string simulatorId, string clientId, string simulatorExternalId, string name, bool active, IList<ConfigOption> configOptions = default(IList<ConfigOption>), SimulatorModel simulatorModel = default(SimulatorModel))
        {
            SimulatorId = simulatorId;
            ClientId = clientId;
            SimulatorExternalId = simulatorExternalId;
            Name = name;
            ConfigOptions = configOptions;
            Active = active;
            SimulatorModel = simulatorModel;
        }

        [JsonProperty(PropertyName = "simulatorId")]
        public string SimulatorId { get; set; }

        [JsonProperty(PropertyName = "clientId")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "simulatorExternalId")]
        public string SimulatorExternalId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "configOptions")]
        public IList<ConfigOption> ConfigOptions { get; set; }

        /// <summary>
        /// A plain bool, so a JSON body without active deserializes as false.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "simulatorModel")]
        public SimulatorModel SimulatorModel { get; set; }

        public virtual void Validate()
        {
            // The checks run in a fixed order and stop at the first null, so a simulator missing
            // both ClientId and Name reports ClientId. Empty strings pass, because only null is
            // tested.
            if (SimulatorId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "SimulatorId");
            }
            if (ClientId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ClientId");
            }
            if (SimulatorExternalId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "SimulatorExternalId");
            }
            if (Name == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Name");
            }
            // A null option list and null entries are skipped; each remaining option is validated
            // in list order.
            if (ConfigOptions != null)
            {
                foreach (var element in ConfigOptions)
                {
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
            if (SimulatorModel != null)
            {
                SimulatorModel.Validate();
            }
        }
    }
}
