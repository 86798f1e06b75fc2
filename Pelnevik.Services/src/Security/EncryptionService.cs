/*
 * Produces random Base64 salts and salted password hashes. CreateSaltKey draws random bytes, and
 * CreatePasswordHash appends the salt to the password and hashes the result with the named
 * algorithm through FormsAuthentication. The same salt and format must be reused to reproduce a
 * stored hash.
 */
using System;
using System.Linq;
using System.Web;
using Pelnevik.Services.Security;

namespace Pelnevik.Services.Security
{
    public class EncryptionService : IEncryptionService
    {

        public virtual string CreateSaltKey(int size)
        {
            // Generate a cryptographic random number
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                // The Base64 result has 4 * ceil(size / 3) characters, so 5 bytes give 8
                // characters.
                var buff = new byte[size];

                rng.GetBytes(buff);

                // Return a Base64 string representation of the random number
                return Convert.ToBase64String(buff);
            }
        }

        /// <summary>
        /// Create password hash
        /// </summary>
        public virtual string CreatePasswordHash(string password, string saltkey, string passwordFormat = "SHA1")
        {
            if (String.IsNullOrEmpty(passwordFormat))
                passwordFormat = "SHA1";

            // The salt follows the password, so every caller that checks a hash must join them in
            // the same order.
            var saltAndPassword = String.Concat(password, saltkey);

            var hashedPassword = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(saltAndPassword, passwordFormat);
            return hashedPassword;
        }
    }
}
