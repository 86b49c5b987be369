/*
 * Models a capture host assigned to a location, optionally carrying the nested capture host, the
 * live session running on it and an untyped location. Validate checks the host's own required id
 * and name, then hands off to CaptureHost.Validate and LiveSession.Validate for whichever nested
 * objects are present, so validation cascades down to the session's roles.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class LocationCaptureHost : ComboBoxListItem
    {
        /// <summary>
        /// Initializes a new instance of the LocationCaptureHost class.
        /// </summary>
        public LocationCaptureHost() { }

        /// <summary>
        /// Initializes a new instance of the LocationCaptureHost class.
        /// </summary>
        public LocationCaptureHost(string captureHostId, string name, bool active, bool inUse, string locationId = default(string), string locationUrl = default(string), CaptureHost captureHost = default(CaptureHost), LiveSession session = default(LiveSession), object location = default(object))
            : base()
        {
            // Assignment order differs from parameter order; only captureHostId, name, active and
            // inUse have no default.
            CaptureHostId = captureHostId;
            LocationId = locationId;
            LocationUrl = locationUrl;
            CaptureHost = captureHost;
            Name = name;
            Active = active;
            InUse = inUse;
            Session = session;
            Location = location;
        }

        [JsonProperty(PropertyName = "captureHostId")]
        public string CaptureHostId { get; set; }

        [JsonProperty(PropertyName = "locationId")]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "captureHost")]
        public CaptureHost CaptureHost { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        [JsonProperty(PropertyName = "session")]
        public LiveSession Session { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET stores whatever JSON arrives here as a JToken rather than
        /// mapping it to the Location model, and Validate does not look at it.
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public object Location { get; set; }

        [JsonProperty(PropertyName = "locationUrl")]
        public string LocationUrl { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (CaptureHostId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureHostId");
            }
            if (Name == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Name");
            }
            // Nested objects are validated only when non-null, and only after the host's own
            // fields, so a missing Name is reported before any error inside CaptureHost or
            // Session.
            if (CaptureHost != null)
            {
                CaptureHost.Validate();
            }
            if (Session != null)
            {
                Session.Validate();
            }
        }
    }
}
