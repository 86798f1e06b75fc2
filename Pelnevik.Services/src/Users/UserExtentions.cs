/*
 * Role checks on a User. IsAdmin and IsMember delegate to IsInUserRole, which matches role names
 * exactly and by default ignores inactive roles.
 */
using System;
using System.Linq;
using System.Web;
using Pelnevik.Domain.Users;

namespace Pelnevik.Services.Users
{
    public static class UserExtentions
    {
        public static bool IsInUserRole(this User user, string roleName, bool onlyActiveRoles = true)
        {
            if (user == null)
                return false;

            if (String.IsNullOrEmpty(roleName))
                return false;

            // With onlyActiveRoles false, the first filter passes every role, so an inactive
            // Administrators role still counts.
            return user.UserRoles.Where(cr => !onlyActiveRoles || cr.Active)
                       .FirstOrDefault(cr => cr.Name == roleName) != null;
        }

        /// <summary>
        /// A null user reaches IsInUserRole as null and yields false rather than throwing.
        /// </summary>
        public static bool IsAdmin(this User user, bool onlyActiveRoles = true)
        {
            return user.IsInUserRole(UserRoleNames.Administrators, onlyActiveRoles);
        }

        public static bool IsMember(this User user, bool onlyActiveRoles = true)
        {
            return user.IsInUserRole(UserRoleNames.Members, onlyActiveRoles);
        }
    }
}
