/*
 * Models a live session in JSON, carrying its ids, title, live and in-use flags, optional start
 * and end times and the roles and access list attached to it. Validate requires SessionId and
 * Title and then validates each non-null Role, so one call checks the whole session;
 * LocationCaptureHost.Validate reaches this method through its Session property.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System;

    public class LiveSession
    {
        /// <summary>
        /// Initializes a new instance of the LiveSession class.
        /// </summary>
        public LiveSession() { }

        /// <summary>
        /// Initializes a new instance of the LiveSession class.
        /// </summary>
        public LiveSession(bool inUse, bool live, string sessionId, string recordingId, string title, DateTime? startTs = default(DateTime?), DateTime? endTs = default(DateTime?), IList<Role> roles = default(IList<Role>), IList<string> acl = default(IList<string>))
        {
            InUse = inUse;
            Live = live;
            SessionId = sessionId;
            RecordingId = recordingId;
            Title = title;
            StartTs = startTs;
            EndTs = endTs;
            Roles = roles;
            Acl = acl;
        }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        [JsonProperty(PropertyName = "live")]
        public bool Live { get; set; }

        [JsonProperty(PropertyName = "recordingId")]
        public string RecordingId { get; set; }

        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Both timestamps go through DateJsonConverter from Microsoft.Rest.Serialization instead
        /// of Json.NET's default date handling, so they are read and written in the same format.
        /// </summary>
        [JsonConverter(typeof(DateJsonConverter))]
        [JsonProperty(PropertyName = "startTs")]
        public DateTime? StartTs { get; set; }

        [JsonConverter(typeof(DateJsonConverter))]
        [JsonProperty(PropertyName = "endTs")]
        public DateTime? EndTs { get; set; }

        /// <summary>
        /// JsonIgnore overrides JsonProperty, so Roles never comes from or goes to JSON; the role
        /// loop in Validate only sees roles set through the constructor or setter.
        /// </summary>
        [JsonProperty(PropertyName = "roles")]
        [JsonIgnore]
        public IList<Role> Roles { get; set; }

        [JsonProperty(PropertyName = "acl")]
        public IList<string> Acl { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            if (SessionId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "SessionId");
            }
            if (Title == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Title");
            }
            // A null Roles list and null entries are skipped; every other entry must pass
            // Role.Validate, which throws on the first of its five required fields that is null.
            if (Roles != null)
            {
                foreach (var element in Roles)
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
