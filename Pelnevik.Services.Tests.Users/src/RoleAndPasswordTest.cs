/*
 * Checks two rules that need no web request. IsInUserRole skips a role whose Active flag is false,
 * unless false is passed as its second argument. CreatePasswordHash gives the same hash for the
 * same password and salt, and a different hash when only the salt changes.
 */
using NUnit.Framework;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;
using Pelnevik.Services.Users;

namespace Pelnevik.Services.Tests.Users
{
    [TestFixture]
    public class RoleAndPasswordTest
    {
        [Test]
        public void IsInUserRole_passes_over_an_inactive_role_unless_told_otherwise()
        {
            var user = new User();
            user.UserRoles.Add(new UserRole { Name = UserRoleNames.Members, Active = false });

            Assert.IsFalse(user.IsInUserRole(UserRoleNames.Members));
            Assert.IsTrue(user.IsInUserRole(UserRoleNames.Members, false));
        }

        [Test]
        public void The_same_password_and_salt_give_the_same_hash_another_salt_another()
        {
            var encryptionService = new EncryptionService();
            var hash = encryptionService.CreatePasswordHash("password", "salt1");

            Assert.AreEqual(hash, encryptionService.CreatePasswordHash("password", "salt1"));
            // If the hashes were equal here, the salt would not be reaching the hash.
            Assert.AreNotEqual(hash, encryptionService.CreatePasswordHash("password", "salt2"));
        }
    }
}
