/*
 * Models a course record exchanged with the service: access list, identifiers, titles, cutoff
 * settings, release window, learning objectives, timestamps, roles, ownership, organization,
 * status, assets and originating course. The constructor's leading parameters match the fields
 * Validate requires, plus Active, and every other parameter defaults to null. Validate only checks
 * that the required references are non-null and does not look into nested values.
 */
namespace MeteorClient.JsonModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Newtonsoft.Json;

    public class Course
    {
        public Course()
        {
        }

        /// <summary>
        /// No checks happen here, so passing null for a required argument gives an object that
        /// Validate later rejects.
        /// </summary>
        public Course(IList<string> acl, string courseId, string clientId, bool active, string privateTitle, string organizationId, string courseStatusId, string originatingCourseId, string cutoffType = default(string), double? cutoffValue = default(double?), string publicTitle = default(string), DateTime? releaseStartTs = default(DateTime?), DateTime? releaseEndTs = default(DateTime?), string overview = default(string), IList<string> learningObjectives = default(IList<string>), DateTime? createdTs = default(DateTime?), DateTime? updatedTs = default(DateTime?), IList<string> roles = default(IList<string>), string ownerUserId = default(string), object owner = default(object), object organization = default(object), object courseStatus = default(object), IList<string> assets = default(IList<string>), bool? inUse = default(bool?))
        {
            Acl = acl;
            CourseId = courseId;
            ClientId = clientId;
            Active = active;
            CutoffType = cutoffType;
            CutoffValue = cutoffValue;
            PrivateTitle = privateTitle;
            PublicTitle = publicTitle;
            ReleaseStartTs = releaseStartTs;
            ReleaseEndTs = releaseEndTs;
            Overview = overview;
            LearningObjectives = learningObjectives;
            CreatedTs = createdTs;
            UpdatedTs = updatedTs;
            Roles = roles;
            OwnerUserId = ownerUserId;
            Owner = owner;
            OrganizationId = organizationId;
            Organization = organization;
            CourseStatusId = courseStatusId;
            CourseStatus = courseStatus;
            Assets = assets;
            InUse = inUse;
            OriginatingCourseId = originatingCourseId;
        }

        [JsonProperty(PropertyName = "acl")]
        public IList<string> Acl { get; set; }

        [JsonProperty(PropertyName = "courseId")]
        public string CourseId { get; set; }

        [JsonProperty(PropertyName = "clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing active field reads as false, whereas InUse below is bool? and
        /// stays null when absent.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "cutoffType")]
        public string CutoffType { get; set; }

        /// <summary>
        /// Nullable like CutoffType; neither is validated, and a missing value stays null instead
        /// of 0.
        /// </summary>
        [JsonProperty(PropertyName = "cutoffValue")]
        public double? CutoffValue { get; set; }

        [JsonProperty(PropertyName = "privateTitle")]
        public string PrivateTitle { get; set; }

        [JsonProperty(PropertyName = "publicTitle")]
        public string PublicTitle { get; set; }

        /// <summary>
        /// All four timestamp fields use DateJsonConverter, which writes a date-only string, so
        /// times of day do not survive a round trip.
        /// </summary>
        [JsonProperty(PropertyName = "releaseStartTs")]
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime? ReleaseStartTs { get; set; }

        [JsonProperty(PropertyName = "releaseEndTs")]
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime? ReleaseEndTs { get; set; }

        [JsonProperty(PropertyName = "overview")]
        public string Overview { get; set; }

        [JsonProperty(PropertyName = "learningObjectives")]
        public IList<string> LearningObjectives { get; set; }

        [JsonProperty(PropertyName = "createdTs")]
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime? CreatedTs { get; set; }

        [JsonProperty(PropertyName = "updatedTs")]
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime? UpdatedTs { get; set; }

        [JsonProperty(PropertyName = "roles")]
        public IList<string> Roles { get; set; }

        /// <summary>
        /// OwnerUserId is optional and is not checked against Owner.
        /// </summary>
        [JsonProperty(PropertyName = "ownerUserId")]
        public string OwnerUserId { get; set; }

        /// <summary>
        /// Owner, Organization and CourseStatus are typed object, so Json.NET stores a nested JSON
        /// object as a JObject. Callers must read fields from that object instead of from a typed
        /// model.
        /// </summary>
        [JsonProperty(PropertyName = "owner")]
        public object Owner { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "organization")]
        public object Organization { get; set; }

        /// <summary>
        /// CourseStatusId is required, while the CourseStatus object beside it is optional and
        /// untyped.
        /// </summary>
        [JsonProperty(PropertyName = "courseStatusId")]
        public string CourseStatusId { get; set; }

        [JsonProperty(PropertyName = "courseStatus")]
        public object CourseStatus { get; set; }

        [JsonProperty(PropertyName = "assets")]
        public IList<string> Assets { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool? InUse { get; set; }

        [JsonProperty(PropertyName = "originatingCourseId")]
        public string OriginatingCourseId { get; set; }

        public virtual void Validate()
        {
            // Seven references are required and checked in this order, throwing on the first null;
            // for example, a course missing both ClientId and OrganizationId reports ClientId. An
            // empty Acl list passes, since only null is rejected, and the optional and
            // object-typed members are never inspected.
            if (Acl == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Acl");
            }
            if (CourseId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CourseId");
            }
            if (ClientId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "ClientId");
            }
            if (PrivateTitle == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PrivateTitle");
            }
            if (OrganizationId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "OrganizationId");
            }
            if (CourseStatusId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CourseStatusId");
            }
            if (OriginatingCourseId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "OriginatingCourseId");
            }
        }
    }
}
