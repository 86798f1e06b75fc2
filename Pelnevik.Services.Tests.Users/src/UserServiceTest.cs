/*
 * Checks UserService against mocked repositories in NUnit, with no real data store. SetUp builds a
 * fake HTTP context, mocks of the user and role repositories and a real EncryptionService. It
 * stores one active admin user whose password is kept as a salt plus a SHA1 hash. Each test then
 * calls the service once and asserts on what it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Rhino.Mocks;
using Pelnevik.Domain.Fakes;
using Pelnevik.Services.Security;
using Pelnevik.Data.Infrastructure;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Users;
using System.Web;

namespace Pelnevik.Services.Tests.Users
{
    [TestFixture]
    public class UserServiceTest
    {
        #region Properties

        private IRepository<User> _userRepo;
        private IRepository<UserRole> _userRoleRepo;
        private IUserService _userService;
        private IEncryptionService _encryptionService;
        private HttpContextBase _httpContext;
        
        #endregion

        /// <summary>
        /// NUnit runs this before every test, so each test gets new mocks and a newly salted hash.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            _httpContext = new FakeHttpContext("localhost");

            _userRepo           = MockRepository.GenerateMock<IRepository<User>>();
            _userRoleRepo        = MockRepository.GenerateMock<IRepository<UserRole>>();
            _encryptionService  = new EncryptionService();

            //create user role
            var adminRole = new UserRole()
            {
                Name    = UserRoleNames.Administrators,
                Active  = true
            };

            var memberRole = new UserRole()
            {
                Name    = UserRoleNames.Members,
                Active  = true
            };

            //create user
            var user        = new User()
            {
                Username        = "test",
                Email           = "test@test.com",
                Password        = "password",
                Active          = true,
                IsAdminAccount  = true,
                CreatedOnUtc    = DateTime.UtcNow
            };

            user.UserRoles.Add(adminRole);

            // The salt and hash overwrite the plain Password set above, so the stored user holds
            // only the salted hash.
            var saltKey      = _encryptionService.CreateSaltKey(5);
            var passwordHash = _encryptionService.CreatePasswordHash("password", saltKey, "SHA1");

            user.PasswordSalt   = saltKey;
            user.Password       = passwordHash;

            // The role list holds both roles, though the user carries only the admin role.
            _userRoleRepo.Expect(x => x.Table)
                .Return((new List<UserRole>() {adminRole, memberRole}).AsQueryable());

            _userRepo.Expect(x => x.Table)
                .Return((new List<User>() { user }).AsQueryable());

            //service
            _userService = new UserService(_userRepo, _userRoleRepo, _encryptionService, _httpContext);
        }

        #region Unit Test

        [Test]
        public void Can_load_user_by_name()
        {
            // "test" matches the Username of the single user in the mocked table.
            var user = _userService.GetUserByName("test");

            Assert.IsNotNull(user);
        }

        [Test]
        public void Can_validate_an_user()
        {
            // The plain password here is the same text hashed in SetUp.
            var user = new User()
            {
                Username = "test",
                Password = "password"
            };

            var results = _userService.ValidateUser(user);

            Assert.IsTrue(results);
        }

        #endregion

    }
}
