/*
 * Manages users through repositories. It looks users up by name, email or id; creates them with a
 * salted hash and a default role; and commits deletes and updates immediately. Password checks
 * rehash the typed password with the stored salt and record the login time. SignIn writes a
 * forms-authentication cookie to the response of the passed context. CreateUser and ValidateUser
 * both hash with the fixed format constant, which keeps their results comparable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using Pelnevik.Data.Infrastructure;
using Pelnevik.Domain;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;

namespace Pelnevik.Services.Users
{
    public class UserService : IUserService
    {
        /// <summary>
        /// Shared by CreateUser and ValidateUser; changing it makes existing stored hashes stop
        /// matching at login.
        /// </summary>
        private const string Passwordformate = "SHA1";

        private readonly IRepository<User> _userRepository;
        private readonly IRepository<UserRole> _roleRepository;
        private IEncryptionService _encryptionService;
        /// <summary>
        /// Replaced by the context passed to SignIn, which is the one the cookie is written to.
        /// </summary>
        private HttpContextBase _httpContext;

        public UserService(IRepository<User> userRepository,IRepository<UserRole> roleRepository, IEncryptionService encryptionService, HttpContextBase httpContext)
        {
            _userRepository = userRepository;
            _encryptionService = encryptionService;
            _httpContext = httpContext;
            _roleRepository = roleRepository;
        }


        public User GetUserByName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return null;

            // Ordering by Id makes the first match the lowest Id when names repeat.
            var user = _userRepository.Table.OrderBy(c => c.Id).Where(c => c.Username == userName).FirstOrDefault();
            return user;
        }

        public User GetUserByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;

            var user = _userRepository.Table.OrderBy(c => c.Id).Where(c => c.Email == email).FirstOrDefault();
            return user;
        }

        public User GetUserById(int userId)
        {
            // Zero is treated as no user and never reaches the repository.
            if (userId == 0)
                return null;

            var user = _userRepository.GetById(userId);
            return user;
        }

        public IEnumerable<User> GetUsers()
        {
            var users = _userRepository.Table.ToList();
            return users;
        }

        public void CreateUser(User user)
        {

            // If the name is taken, the method returns without saving or signalling, and the
            // passed user keeps its plain password.
            var existinguser = _userRepository.Table.OrderBy(c => c.Id).Where(c => c.Username == user.Username).FirstOrDefault();
            if (existinguser == null)
            {
                // Five random bytes become an 8-character Base64 salt, stored beside the hash so
                // ValidateUser can rehash with it.
                string saltkey = _encryptionService.CreateSaltKey(5);
                string hashedpassword = _encryptionService.CreatePasswordHash(user.Password, saltkey, Passwordformate);
                user.Password = hashedpassword;
                user.PasswordSalt = saltkey;

                UserRole roleToAssign = null;

                if (user.IsAdminAccount)
                {
                    roleToAssign = GetUserRoleByRoleName(UserRoleNames.Administrators);
                }
                else
                {
                    roleToAssign = GetUserRoleByRoleName(UserRoleNames.Members);
                }

               // Assumes the Administrators and Members roles already exist in the role table.
               user.UserRoles.Add(roleToAssign);

                // Insert followed by SaveUser commits the new user and its role link together.
                _userRepository.Insert(user);
                SaveUser();
            }  
        }

        public void DeleteUser(int id)
        {
            User user = _userRepository.GetById(id);
            if (user != null)
            {
                _userRepository.Delete(user);
                SaveUser();
            }
        }

        public void UpdateUser(User user)
        {
            if (user != null)
            {
                _userRepository.Update(user);
                SaveUser();
            }
        }

        public void SaveUser()
        {
            _userRepository.SaveChanges();
        }

        public virtual bool ValidateUser(User user)
        {
            // The argument carries the typed plain password; only its Username and Password are
            // read.
            User existinguser = GetUserByName(user.Username);
            if (existinguser == null)
                return false;

            // With stored salt S and typed password p, this computes Hash(p + S) exactly as
            // CreateUser did, so equal strings mean the password matches.
            string hashedpassword = _encryptionService.CreatePasswordHash(user.Password, existinguser.PasswordSalt, Passwordformate);
            bool userfind = hashedpassword == existinguser.Password;

            if (userfind)
            {
                // A successful check also writes the login time through UpdateUser, which saves
                // immediately.
                existinguser.LastLoginDateUtc = DateTime.UtcNow;
                UpdateUser(existinguser);
            }

            return userfind;
        }

        public virtual void SignIn(HttpContextBase httpContext, User user, bool createPersistentCookie)
        {
            // The ticket uses local time; with a 30-minute timeout, a ticket issued at 10:00
            // expires at 10:30.
            DateTime now = DateTime.UtcNow.ToLocalTime();
            TimeSpan expirationTimeSpan = System.Web.Security.FormsAuthentication.Timeout;

            // Version 1 ticket; the user name serves as both the identity and the user data.
            var ticket = new System.Web.Security.FormsAuthenticationTicket(
                1,
                user.Username,
                now,
                now.Add(expirationTimeSpan),
                createPersistentCookie,
                user.Username,
                System.Web.Security.FormsAuthentication.FormsCookiePath);

            // Encrypt the ticket.
            var encryptedTicket = System.Web.Security.FormsAuthentication.Encrypt(ticket);

            // Create the cookie.
            var cookie = new HttpCookie(System.Web.Security.FormsAuthentication.FormsCookieName, encryptedTicket)
            {
                HttpOnly = true
            };

            // Only persistent tickets get an Expires date; otherwise the cookie lasts for the
            // browser session.
            if (ticket.IsPersistent)
            {
                cookie.Expires = ticket.Expiration;
            }
            cookie.Secure = System.Web.Security.FormsAuthentication.RequireSSL;
            cookie.Path = System.Web.Security.FormsAuthentication.FormsCookiePath;
            if (System.Web.Security.FormsAuthentication.CookieDomain != null)
            {
                cookie.Domain = System.Web.Security.FormsAuthentication.CookieDomain;
            }

            _httpContext = httpContext;
            _httpContext.Response.Cookies.Add(cookie);
         
        }

        public virtual void SignOut()
        {
            // Clears the forms-authentication cookie through FormsAuthentication; the stored
            // context field is not used here.
            System.Web.Security.FormsAuthentication.SignOut();
        }

        public UserRole GetUserRoleByRoleName(string roleName)
        {
            // Exact name match; returns null when no role has that name.
            var role = _roleRepository.Table.Where(c=>c.Name==roleName).FirstOrDefault();
            return role;
        }
    }
}
