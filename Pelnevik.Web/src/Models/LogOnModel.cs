/*
 * Log-on form fields; a missing UserName or Password is recorded as a ModelState error.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelnevik.Web.Models
{
    public class LogOnModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
