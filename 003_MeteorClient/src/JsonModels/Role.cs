/*
 * Models a role in JSON that ties a permission group to users, user groups and organizations by
 * id. Validate requires every field except PermissionGroup, and LiveSession.Validate calls it for
 * each non-null role in its Roles list.
 */
namespace MeteorClient.JsonModels
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class Role
    {
        /// <summary>
        /// Initializes a new instance of the Role class.
        /// </summary>
        public Role() { }

        /// <summary>
        /// Initializes a new instance of the Role class.
        /// </summary>
        public Role(string permissionGroupId, string roleId, IList<string> users, IList<string> userGroups, IList<string> organizations, object permissionGroup = default(object))
        {
            // The three lists are required constructor parameters, matching the null checks in
            // Validate; only permissionGroup has a default.
            PermissionGroupId = permissionGroupId;
            RoleId = roleId;
            PermissionGroup = permissionGroup;
            Users = users;
            UserGroups = userGroups;
            Organizations = organizations;
        }

        [JsonProperty(PropertyName = "permissionGroupId")]
        public string PermissionGroupId { get; set; }

        [JsonProperty(PropertyName = "roleId")]
        public string RoleId { get; set; }

        /// <summary>
        /// Typed as object and never validated, so any JSON value, or null, is accepted.
        /// </summary>
        [JsonProperty(PropertyName = "permissionGroup")]
        public object PermissionGroup { get; set; }

        [JsonProperty(PropertyName = "users")]
        public IList<string> Users { get; set; }

        [JsonProperty(PropertyName = "userGroups")]
        public IList<string> UserGroups { get; set; }

        [JsonProperty(PropertyName = "organizations")]
        public IList<string> Organizations { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // Ids are checked before the lists and the checks stop at the first null, so a role
            // with a null RoleId and null Users reports RoleId.
            if (PermissionGroupId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PermissionGroupId");
            }
            if (RoleId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "RoleId");
            }
            // Only null fails: an empty Users, UserGroups or Organizations list passes these
            // checks.
            if (Users == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Users");
            }
            if (UserGroups == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "UserGroups");
            }
            if (Organizations == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Organizations");
            }
        }
    }
}
