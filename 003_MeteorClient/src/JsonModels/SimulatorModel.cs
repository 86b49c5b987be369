namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// The model of a configured simulator; simulatorModelId and name are required.
    /// </summary>
    public class SimulatorModel
    {
        /// <summary>
        /// Initializes a new instance of the SimulatorModel class.
        /// </summary>
        public SimulatorModel() { }

        /// <summary>
        /// Initializes a new instance of the SimulatorModel class.
        /// </summary>
        public SimulatorModel(string simulatorModelId, string name)
        {
            SimulatorModelId = simulatorModelId;
            Name = name;
        }

        [JsonProperty(PropertyName = "simulatorModelId")]
        public string SimulatorModelId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (SimulatorModelId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "SimulatorModelId");
            }
            if (Name == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Name");
            }
        }
    }
}
