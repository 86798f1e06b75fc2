/*
 * User data passed between the controller and its views for profile, list and edit; posted back,
 * Id picks the user to change.
 */
using System;

namespace Pelnevik.Web.Models
{
    public class UserViewModel
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsAdminAccount { get; set; }
        public string MailingAddress { get; set; }
        public DateTime? LastLoginDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool Active { get; set; }
    }
}
