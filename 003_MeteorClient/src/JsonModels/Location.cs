/*
 * Plain JSON model for a location, with its ids, parent id, name, sort value and flags; it has no
 * Validate method, so nothing here enforces any field.
 */
namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    public class Location
    {
        /// <summary>
        /// Initializes a new instance of the Location class.
        /// </summary>
        public Location() { }

        /// <summary>
        /// Initializes a new instance of the Location class.
        /// </summary>
        public Location(bool inUse, string locationId, string clientId, string parentLocationId, string name, double? sort, bool active)
        {
            // Every argument is required and assigned as given, so null ids, a null name or a null
            // Sort are stored unchanged.
            InUse = inUse;
            LocationId = locationId;
            ClientId = clientId;
            ParentLocationId = parentLocationId;
            Name = name;
            Sort = sort;
            Active = active;
        }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        [JsonProperty(PropertyName = "locationId")]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "clientId")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "parentLocationId")]
        public string ParentLocationId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Sort is a nullable double while Active and InUse are plain bools, so a missing sort
        /// reads as null but missing flags read as false.
        /// </summary>
        [JsonProperty(PropertyName = "sort")]
        public double? Sort { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }
    }
}
