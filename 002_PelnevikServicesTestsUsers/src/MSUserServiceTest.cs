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
    /// MSTest copy of the NUnit checks; setup runs once per class, not once per test.
    /// </summary>
    [TestClass]
    public class MSUserServiceTest
    {
        #region ContextAndAssert Properties

        private TestContext testContextInstance;
        /// <summary>
        /// Static because ClassInitialize is static; every test shares the same mocks and service.
        /// </summary>
        private static IRepository<User> _userRepo;
        private static IRepository<UserRole> _userRoleRepo;
        private static IUserService _userService;
        private static IEncryptionService _encryptionService;
        private static HttpContextBase _httpContext;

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

        //Use ClassInitialize to run code before running the first test in the class
        [ClassInitialize()]
        public static void MyClassInitialize(TestContext testContext)
        {
            // Runs once before the first test, so both tests use one set of mocks.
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

            // The expectation is set once for the whole class, yet both tests may read Table
            // through the service; the test order can then change what later reads return.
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

            // Relies on the salted hash made in ClassInitialize; the plain password must equal the
            // one hashed there.
            var results = _userService.ValidateUser(user);

            Assert.IsTrue(results);
        }

        #endregion

    }
}
