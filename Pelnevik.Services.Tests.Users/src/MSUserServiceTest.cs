using Pelnevik.Data.Infrastructure;
using Pelnevik.Domain.Fakes;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;
using Pelnevik.Services.Users;
using System;
using System.Linq;
using System.Web;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Rhino.Mocks;
using System.Collections.Generic;

namespace Pelnevik.Services.Tests.Users
{
    /// <summary>
    /// MSTest copy of the NUnit checks; setup runs before every test, as in the NUnit fixture.
    /// </summary>
    [TestClass]
    public class MSUserServiceTest
    {
        #region ContextAndAssert Properties

        private TestContext testContextInstance;
        /// <summary>
        /// Set anew by TestInitialize before every test, so no test shares another's mocks.
        /// </summary>
        private IRepository<User> _userRepo;
        private IRepository<UserRole> _userRoleRepo;
        private IUserService _userService;
        private IEncryptionService _encryptionService;
        private HttpContextBase _httpContext;

        ///<summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        #endregion

        #region Additional test attributes

        //Use TestInitialize to run code before running each test
        [TestInitialize()]
        public void MyTestInitialize()
        {
            // Runs before each test, so every test gets fresh mocks.
            _httpContext = new FakeHttpContext("localhost");

            _userRepo = MockRepository.GenerateMock<IRepository<User>>();
            _userRoleRepo = MockRepository.GenerateMock<IRepository<UserRole>>();
            _encryptionService = new EncryptionService();

            //create user role
            var adminRole = new UserRole()
            {
                Name = UserRoleNames.Administrators,
                Active = true
            };

            var memberRole = new UserRole()
            {
                Name = UserRoleNames.Members,
                Active = true
            };

            //create user
            var user = new User()
            {
                Username = "test",
                Email = "test@test.com",
                Password = "password",
                Active = true,
                IsAdminAccount = true,
                CreatedOnUtc = DateTime.UtcNow
            };

            user.UserRoles.Add(adminRole);

            var saltKey = _encryptionService.CreateSaltKey(5);
            var passwordHash = _encryptionService.CreatePasswordHash("password", saltKey, "SHA1");

            user.PasswordSalt = saltKey;
            user.Password = passwordHash;

            // Each test gets its own expectation for the one read of Table it makes through the
            // service, whatever the test order.
            _userRoleRepo.Expect(x => x.Table)
                .Return((new List<UserRole>() { adminRole, memberRole }).AsQueryable());

            _userRepo.Expect(x => x.Table)
                .Return((new List<User>() { user }).AsQueryable());

            //service
            _userService = new UserService(_userRepo, _userRoleRepo, _encryptionService, _httpContext);
        }
        #endregion

        #region Unit Test

        [TestMethod]
        public void Can_load_user_by_name()
        {
            var user = _userService.GetUserByName("test");

            Assert.IsNotNull(user);
        }

        [TestMethod]
        public void Can_validate_an_user()
        {
            var user = new User()
            {
                Username = "test",
                Password = "password"
            };

            // Relies on the salted hash made in TestInitialize; the plain password must equal the
            // one hashed there.
            var results = _userService.ValidateUser(user);

            Assert.IsTrue(results);
        }

        #endregion

    }
}
