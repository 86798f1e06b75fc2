/*
 * A stored user account, mapped column by column in Database, with its roles linked through a
 * many-to-many table shared with other users.
 */
using System;
using System.Collections.Generic;

namespace Pelnevik.Domain.Users
{
    public class User : BaseEntity
    {
        public User()
        {
            // Starts with an empty role list, so a new user can take roles before it is saved.
            UserRoles = new List<UserRole>();
        }

        public Guid UserGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string PasswordSalt { get; set; }
        public PasswordFormat PasswordFormat { get; set; }
        public bool Active { get; set; }
        public bool IsAdminAccount { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? LastLoginDateUtc { get; set; }
        public string MailingAddress { get; set; }
        public IList<UserRole> UserRoles { get; set; }
    }
}
