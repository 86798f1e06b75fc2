/*
 * Contract for user lookup, storage, password checks, role lookup and forms-authentication sign-in
 * and sign-out. In the implementation, CreateUser, DeleteUser and UpdateUser commit at once, while
 * SaveUser commits pending repository changes.
 */
using System.Collections.Generic;
using System.Web;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;

namespace Pelnevik.Services.Users
{
    public interface IUserService
    {
        User GetUserByName(string userName);
        User GetUserByEmail(string email);
        User GetUserById(int id);
        IEnumerable<User> GetUsers();
        void CreateUser(User user);
        void DeleteUser(int id);
        void UpdateUser(User user);
        void SaveUser();
        bool ValidateUser(User user);
        UserRole GetUserRoleByRoleName(string roleName);
        void SignIn(HttpContextBase httpContext, User user, bool createPersistentCookie);
        void SignOut();

    }
}
