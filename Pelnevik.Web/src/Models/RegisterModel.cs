/*
 * Registration form fields. The controller tests expect Active and IsAdminAccount to be honoured
 * only when an administrator registers.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelnevik.Web.Models
{
    public class RegisterModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        public string Email { get; set; }

        [Required]
        public string Password { get; set; }

        public string MailingAddress { get; set; }
        public bool Active { get; set; }
        public bool IsAdminAccount { get; set; }
    }
}
