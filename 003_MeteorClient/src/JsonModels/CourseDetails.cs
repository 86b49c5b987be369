/*
 * Carries four of Course's descriptive fields under the same JSON names, so the values match
 * Course by name.
 */
namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    public class CourseDetails
    {
        public CourseDetails()
        {
        }

        /// <summary>
        /// All parameters are optional and there is no Validate, so any mix of nulls is accepted,
        /// unlike Course, where PrivateTitle and OrganizationId are required.
        /// </summary>
        public CourseDetails(string privateTitle = default(string), string publicTitle = default(string), string overview = default(string), string organizationId = default(string))
        {
            PrivateTitle = privateTitle;
            PublicTitle = publicTitle;
            Overview = overview;
            OrganizationId = organizationId;
        }

        [JsonProperty(PropertyName = "privateTitle")]
        public string PrivateTitle { get; set; }

        [JsonProperty(PropertyName = "publicTitle")]
        public string PublicTitle { get; set; }

        [JsonProperty(PropertyName = "overview")]
        public string Overview { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }
    }
}
