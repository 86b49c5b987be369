/*
 * Models a course as exchanged in JSON: each property is bound to a camelCase key by JsonProperty,
 * and Validate checks the three reference-typed fields that must be present before the object is
 * used or sent.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Derives from ComboBoxListItem, so a course can be used wherever that base type is expected;
    /// the full constructor calls the parameterless base constructor before setting its own fields.
    /// </summary>
    public class LiveCourse : ComboBoxListItem
    {
        /// <summary>
        /// Initializes a new instance of the LiveCourse class.
        /// </summary>
        public LiveCourse() { }

        /// <summary>
        /// Initializes a new instance of the LiveCourse class.
        /// </summary>
        public LiveCourse(string courseId, string privateTitle, bool active, object courseStatus, bool inUse, IList<string> acl = default(IList<string>))
            : base()
        {
            CourseId = courseId;
            PrivateTitle = privateTitle;
            Active = active;
            CourseStatus = courseStatus;
            InUse = inUse;
            Acl = acl;
        }

        [JsonProperty(PropertyName = "courseId")]
        public string CourseId { get; set; }

        [JsonProperty(PropertyName = "privateTitle")]
        public string PrivateTitle { get; set; }

        /// <summary>
        /// Active and InUse are non-nullable, so a JSON body that omits them leaves false rather
        /// than null, and Validate has nothing to check for them.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// Typed as object, so any JSON shape is accepted here; Validate only requires that it is
        /// not null.
        /// </summary>
        [JsonProperty(PropertyName = "courseStatus")]
        public object CourseStatus { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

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
            // Checks run in order and stop at the first failure: with both CourseId and
            // PrivateTitle null, the exception names CourseId. Acl is never checked, so a null
            // list passes.
            if (CourseId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CourseId");
            }
            if (PrivateTitle == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PrivateTitle");
            }
            if (CourseStatus == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CourseStatus");
            }
        }
    }
}
