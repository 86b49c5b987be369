namespace MeteorClient.JsonModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// The signed-in user's profile; every field is optional.
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// Initializes a new instance of the UserProfile class.
        /// </summary>
        public UserProfile() { }

        /// <summary>
        /// Initializes a new instance of the UserProfile class.
        /// </summary>
        public UserProfile(string userId = default(string), string email = default(string), string firstName = default(string), string lastName = default(string), string organizationId = default(string))
        {
            UserId = userId;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            OrganizationId = organizationId;
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }
    }
}
