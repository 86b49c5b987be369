/*
 * Queries and manages Windows accounts for the current process and for machine-local users and
 * groups. Existence checks query Win32_Account through WMI, while create, delete, password and
 * group operations go through System.DirectoryServices.AccountManagement. Those operations all get
 * their PrincipalContext from GetDomain, which builds a Machine context, so the domain argument
 * names the machine store to use and null means the local machine.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace IxroTia.Utilites
{
    public static class UserUtil
    {

        public static string CurrentUserName
        {
            get
            {
                return WindowsIdentity.GetCurrent().Name;
            }
        }

        public static NTAccount LocalAdminGroup
        {
            get
            {
                // Resolves the Administrators group through its well-known SID, so the returned
                // account name is correct on localized Windows installations.
                return new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)) as NTAccount;
            }
        }

        public static bool UserExists(string userName)
        {
            return UserExists(userName, null);
        }

        public static bool LocalUserExists(string userName)
        {
            return UserExists(userName, Environment.MachineName);
        }

        /// <summary>
        /// With a null domain, every Win32_Account is enumerated. Otherwise a WQL DOMAIN filter is
        /// built, with backslashes and single quotes escaped so the value stays inside the quoted
        /// literal.
        /// </summary>
        public static bool UserExists(string userName, string domain)
        {
            using (var searcher = new ManagementObjectSearcher(domain != null ? new SelectQuery("Win32_Account", string.Format("DOMAIN='{0}'", domain.Replace("\\", "\\\\").Replace("'", "\\'"))) : new SelectQuery("Win32_Account")))
            {
                foreach (ManagementObject account in searcher.Get())
                {
                    // Names are compared case-insensitively, and the search stops at the first
                    // match.
                    if (account.GetPropertyValue("Name").ToString().ToLowerInvariant() == userName.ToLowerInvariant())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passes for a member of the Administrators role or for LocalSystem, and otherwise throws
        /// ElevatedUserException.
        /// </summary>
        public static void ValidateUserIsAdmin()
        {
            if (!CurrentUserIsAdmin() && !CurrentUserIsLocalSystem())
            {
                throw new ElevatedUserException(string.Format("User '{0}' is not a super user or the current process is not UAC-elevated.", CurrentUserName));
            }
        }

        public static bool CurrentUserIsAdmin()
        {
            // Under UAC, IsInRole(Administrator) is false for an administrator whose process is
            // not elevated.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void ResetPassword(string domain, string username, string newPassword)
        {
            var user = UserPrincipal.FindByIdentity(GetDomain(domain), username);
            if (user != null)
            {
                // SetPassword followed by Save writes the new password to the store. An unknown
                // user is only logged at debug level.
                user.SetPassword(newPassword);
                user.Save();
            }
            else
            {
                Log.Debug(typeof(UserUtil), "Didn't find user {0} for domain {1}, not setting password", username, domain);
            }
        }

        public static void CreateWindowsUserIfDoesNotExist(string domain, string userName, string password, bool passwordNeverExpires = false)
        {
            // The existence check runs against the same machine the account is created on.
            if (UserPrincipal.FindByIdentity(GetDomain(domain), userName) == null)
            {
                // The final true creates the account enabled.
                var up = new UserPrincipal(GetDomain(domain), userName, password, true);
                up.PasswordNeverExpires = passwordNeverExpires;
                up.Save();
            }
        }

        public static void OverwriteUser(string domain, string userName, string password, bool passwordNeverExpires = false)
        {
            // Delete and then create, so the recreated account is new and keeps none of the old
            // account's group memberships.
            DeleteUser(domain, userName);
            CreateWindowsUserIfDoesNotExist(domain, userName, password, passwordNeverExpires);
        }

        public static bool UserExistsInLocalDomain(string userName)
        {
            return LocalUserExists(userName);
        }

        public static bool CurrentUserIsLocalSystem()
        {
            // Compares SecurityIdentifier values, which are equal when the SIDs match.
            return WindowsIdentity.GetCurrent().User == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        }

        public static void MoveUserToGroup(string domain, string userName, GroupPrincipal group)
        {
            var user = UserPrincipal.FindByIdentity(GetDomain(domain), userName);
            if (user != null && group != null)
            {
                if (UserIsInGroup(user, group))
                {
                    Log.Debug(typeof(UserUtil), "User {0} is already part of group {1}, not adding", userName, group.Name);
                }
                else
                {
                    Log.Debug(typeof(UserUtil), "User {0} is not part of group {1}, adding", userName, group.Name);
                    // The group's scope is set to Local before the member is added and the group
                    // is saved.
                    group.GroupScope = GroupScope.Local;
                    group.Members.Add(user);
                    group.Save();
                }
            }
            else
            {
                Log.Debug(typeof(UserUtil), "User {0}:{1} or group was null {2}:{3}", userName, user, group != null ? group.Name : null, group);
            }
        }

        private static bool UserIsInGroup(UserPrincipal userName, GroupPrincipal group)
        {
            // GetMembers(true) expands nested groups, so membership through a subgroup also
            // counts.
            return group.GetMembers(true).ToList().Contains(userName);
        }

        public static void MoveUserToGroup(string domain, string userName, string groupName)
        {
            var group = GroupPrincipal.FindByIdentity(GetDomain(domain), groupName);
            MoveUserToGroup(domain, userName, group);
        }

        public static void DeleteUser(string domain, string userName)
        {
            var resultUser = UserPrincipal.FindByIdentity(GetDomain(domain), userName);
            if (resultUser != null)
            {
                resultUser.Delete();
            }
        }

        /// <summary>
        /// A Machine context, so domain is taken as a computer name, and null selects the local
        /// computer.
        /// </summary>
        private static PrincipalContext GetDomain(string domain)
        {
            return new PrincipalContext(ContextType.Machine, domain);
        }

        public static bool UserIsInGroup(string domain, string userName, string groupName)
        {
            var pc = GetDomain(domain);
            var user = UserPrincipal.FindByIdentity(pc, userName);
            var group = GroupPrincipal.FindByIdentity(pc, groupName);

            return UserIsInGroup(user, group);
        }
    }
}
