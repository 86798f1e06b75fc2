/*
 * Drives UserController end to end over a real session factory and database. Each helper call ends
 * the previous request, disposing its session, then opens a fresh FakeHttpContext and builds the
 * controller through ControllerFactory, so every step runs in a session of its own. Users are
 * created through the controller's Register action, signed in as the administrator found or
 * created once at setup. Names are random, so they do not collide with users from earlier runs.
 * Checks read back through Service(), which is itself a new request, so they see the database
 * rather than the acting request's session. TearDown clears the static current context and
 * disposes the last session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using NHibernate;
using NUnit.Framework;
using Pelnevik.Data.Infrastructure;
using Pelnevik.Domain.Fakes;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;
using Pelnevik.Services.Users;
using Pelnevik.Web;
using Pelnevik.Web.Controllers;
using Pelnevik.Web.Models;

namespace Pelnevik.Services.Tests.Users
{
    /// <summary>
    /// The jobs through UserController as the web application creates it, over the test database
    /// in PostgreSQL; each call is a request of its own, with its own session.
    /// </summary>
    [TestFixture]
    public class UserControllerTest
    {
        /// <summary>
        /// Built once for the whole fixture; building it also updates the schema and adds both
        /// roles.
        /// </summary>
        private ISessionFactory _sessionFactory;
        /// <summary>
        /// The current request's context; its Items hold that request's session, which the next
        /// Request call or TearDown disposes.
        /// </summary>
        private FakeHttpContext _httpContext;
        /// <summary>
        /// The user name signed in for every step that needs administrator rights.
        /// </summary>
        private string _administrator;

        /// <summary>
        /// Runs once before all tests. If no administrator is stored yet, Register(true) runs while
        /// _administrator is still null, so Request signs in with an empty name for that first
        /// registration.
        /// </summary>
        [OneTimeSetUp]
        public void StartApplication()
        {
            // As MvcApplication.Application_Start does; outside a web host, Mono's forms
            // authentication needs the application's virtual path, set once the test config is read
            _sessionFactory = Database.CreateSessionFactory("Pelnevik");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            FormsAuthentication.Initialize();

            // An administrator registers the users; the first registers itself while there is none
            _administrator = Service().GetUsers().Where(u => u.IsAdminAccount).Select(u => u.Username).FirstOrDefault()
                             ?? Register(true);
        }

        /// <summary>
        /// Runs after each test. _httpContext is never null here, because StartApplication already
        /// made a request through Service().
        /// </summary>
        [TearDown]
        public void EndRequest()
        {
            // HttpContext.Current is static and only the LogOut test sets it; clearing it keeps it
            // from carrying over into the next test.
            HttpContext.Current = null;
            ControllerFactory.EndRequest(_httpContext);
        }

        // Ends the last request and starts a new one, signed in as userName when it is given
        private UserController Request(string userName = null)
        {
            // Null only on the very first call; otherwise the previous request's session is
            // disposed, so at most one stays open.
            if (_httpContext != null)
                ControllerFactory.EndRequest(_httpContext);
            _httpContext = new FakeHttpContext("localhost");
            // An empty name gives an identity that is not authenticated and has no roles, which is
            // how an anonymous visitor reaches the controller.
            _httpContext.User = new GenericPrincipal(new GenericIdentity(userName ?? ""), null);
            var requestContext = new RequestContext(_httpContext, new RouteData());
            // Goes through the same factory as the web application, so the controller gets a
            // UserService over the session stored in this context's Items.
            var controller = (UserController)new ControllerFactory(_sessionFactory).CreateController(requestContext, "User");
            // Without a ControllerContext, the controller's HttpContext, User and Response would
            // be null.
            controller.ControllerContext = new ControllerContext(requestContext, controller);
            return controller;
        }

        // The user service of a new request, as the web application creates it
        private IUserService Service()
        {
            // Starting a request first disposes the session of the action just called, so the
            // service reads from the database through a new session.
            Request();
            return new ControllerFactory(_sessionFactory).CreateUserService(_httpContext);
        }

        /// <summary>
        /// Registers a user as the administrator and returns its name, failing the test unless the
        /// success text comes back. The name is "u" plus the first 12 hex digits of a new GUID, 13
        /// characters in all.
        /// </summary>
        private string Register(bool isAdminAccount, bool active = true)
        {
            var userName = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var result = (ContentResult)Request(_administrator).Register(new RegisterModel
            {
                UserName = userName,
                Email = userName + "@test.com",
                Password = "password",
                Active = active,
                IsAdminAccount = isAdminAccount
            });
            Assert.AreEqual("Member creation success", result.Content);
            return userName;
        }

        /// <summary>
        /// True only if the last action added the forms authentication cookie to this request's
        /// response.
        /// </summary>
        private bool HasAuthCookie()
        {
            return _httpContext.Response.Cookies.AllKeys.Contains(FormsAuthentication.FormsCookieName);
        }

        [Test]
        public void Register_stores_a_salted_hash_and_the_role()
        {
            var memberName = Register(false);
            var member = Service().GetUserByName(memberName);
            // The stored value must differ from the plain text and equal the hash of "password"
            // computed with the stored salt.
            Assert.AreNotEqual("password", member.Password);
            Assert.AreEqual(new EncryptionService().CreatePasswordHash("password", member.PasswordSalt), member.Password);
            // Single fails the test if the user got no role or more than one.
            Assert.AreEqual(UserRoleNames.Members, member.UserRoles.Single().Name);

            var adminName = Register(true);
            Assert.AreEqual(UserRoleNames.Administrators, Service().GetUserByName(adminName).UserRoles.Single().Name);

            // A visitor sets neither the rights nor the status of its own account
            Request().Register(new RegisterModel { UserName = "v" + adminName, Email = "v@test.com", Password = "password", IsAdminAccount = true });
            // The visitor's name is built from adminName, so it is as unique as that one. Though
            // the visitor asked for an admin account and left Active false, the stored user is no
            // admin, is active and holds only the Members role.
            var visitor = Service().GetUserByName("v" + adminName);
            Assert.IsFalse(visitor.IsAdminAccount);
            Assert.IsTrue(visitor.Active);
            Assert.AreEqual(UserRoleNames.Members, visitor.UserRoles.Single().Name);
        }

        [Test]
        public void Register_refuses_invalid_input()
        {
            var controller = Request();
            // A direct action call skips model binding and validation, so the error a missing
            // UserName would raise is added by hand.
            controller.ModelState.AddModelError("UserName", "The UserName field is required.");
            var result = (ContentResult)controller.Register(new RegisterModel { Email = "none@test.com", Password = "password" });
            Assert.AreEqual("Invalid input, please correct it.", result.Content);
            // The refused registration stored nothing under its email.
            Assert.IsNull(Service().GetUserByEmail("none@test.com"));

            var userName = Register(false);
            // A name already taken is refused with the same message, even though the email here is
            // new.
            result = (ContentResult)Request().Register(new RegisterModel { UserName = userName, Email = "taken@test.com", Password = "password" });
            Assert.AreEqual("Invalid input, please correct it.", result.Content);
        }

        [Test]
        public void LogOn_with_the_right_password_sets_the_cookie_and_stores_the_time()
        {
            var userName = Register(false);
            // A correct log-on redirects to Home/Index instead of returning a view.
            var result = (RedirectToRouteResult)Request().LogOn(new LogOnModel { UserName = userName, Password = "password" });
            Assert.AreEqual("Index", result.RouteValues["action"]);
            Assert.AreEqual("Home", result.RouteValues["controller"]);
            // Decrypting the cookie's value shows it is a forms ticket for this user.
            var ticket = FormsAuthentication.Decrypt(_httpContext.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
            Assert.AreEqual(userName, ticket.Name);
            Assert.IsFalse(ticket.Expired);
            // Read through a new request, so the login time must have been stored, not only set on
            // the object.
            Assert.IsNotNull(Service().GetUserByName(userName).LastLoginDateUtc);
        }

        [Test]
        public void LogOn_refuses_a_wrong_password_an_inactive_account_and_empty_fields()
        {
            var userName = Register(false);
            var controller = Request();
            controller.LogOn(new LogOnModel { UserName = userName, Password = "wrong" });
            // The error sits under the empty key, which belongs to the whole model rather than to
            // one field.
            Assert.AreEqual("We didn't recognize the user name or password you entered.", controller.ModelState[""].Errors.Single().ErrorMessage);
            Assert.IsFalse(HasAuthCookie());

            var inactiveName = Register(false, false);
            controller = Request();
            // Registered by the administrator with Active false, so even the right password is
            // refused.
            controller.LogOn(new LogOnModel { UserName = inactiveName, Password = "password" });
            Assert.AreEqual("Your account is not active now", controller.ModelState[""].Errors.Single().ErrorMessage);
            Assert.IsFalse(HasAuthCookie());

            controller = Request();
            controller.ModelState.AddModelError("UserName", "The UserName field is required.");
            // With invalid input, LogOn answers with its default view, whose ViewName is empty.
            Assert.AreEqual("", ((ViewResult)controller.LogOn(new LogOnModel())).ViewName);
        }

        [Test]
        public void LogOut_expires_the_cookie_and_redirects_home()
        {
            // FormsAuthentication.SignOut works on the current context
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // Signs in as a new member; LogOut works on the HttpContext.Current set above, so the
            // expired cookie is looked for there, not on the fake context.
            var result = (RedirectToRouteResult)Request(Register(false)).LogOut();
            Assert.AreEqual("Home", result.RouteValues["controller"]);
            // An expiry before now tells the browser to drop the cookie.
            Assert.Less(HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Expires, DateTime.Now);
        }

        [Test]
        public void Profile_shows_the_signed_in_member_and_stores_its_update()
        {
            var userName = Register(false);
            // The parameterless Profile answers with the signed-in member's model.
            var model = (UserViewModel)((ViewResult)Request(userName).Profile()).Model;
            Assert.AreEqual(userName, model.Username);

            // The update goes out in a new request, carrying the id read back from the view model.
            var result = (ContentResult)Request(userName).Profile(new UserViewModel { Id = model.Id, Email = "new" + userName, MailingAddress = "2 Street" });
            Assert.AreEqual("Profile information successfully updated", result.Content);
            var user = Service().GetUserByName(userName);
            Assert.AreEqual("new" + userName, user.Email);
            Assert.AreEqual("2 Street", user.MailingAddress);

            var otherName = Register(false);
            var otherId = Service().GetUserByName(otherName).Id;
            // A member who sends another user's id is refused, and that user keeps the email
            // Register gave it.
            result = (ContentResult)Request(userName).Profile(new UserViewModel { Id = otherId, Email = "new" + otherName });
            Assert.AreEqual("Sorry! unable to update profile", result.Content);
            Assert.AreEqual(otherName + "@test.com", Service().GetUserById(otherId).Email);
        }

        [Test]
        public void MenuView_shows_the_admin_menu_only_to_an_administrator()
        {
            // The partial view's model is a bool, expected true for an administrator and false for
            // a member.
            Assert.IsTrue((bool)((PartialViewResult)Request(Register(true)).MenuView()).Model);
            Assert.IsFalse((bool)((PartialViewResult)Request(Register(false)).MenuView()).Model);
        }

        [Test]
        public void UserList_lists_the_members()
        {
            var userName = Register(false);
            // Signed in as the administrator; an anonymous request gets HttpUnauthorizedResult
            // instead of the list.
            var users = (IEnumerable<UserViewModel>)((ViewResult)Request(_administrator).UserList()).Model;
            Assert.IsTrue(users.Any(u => u.Username == userName));
            Assert.IsInstanceOf<HttpUnauthorizedResult>(Request().UserList());
        }

        [Test]
        public void Edit_stores_the_flags_and_the_address()
        {
            var userName = Register(false);
            var id = Service().GetUserByName(userName).Id;
            // The Edit form for an id shows that user to the administrator.
            Assert.AreEqual(userName, ((UserViewModel)((ViewResult)Request(_administrator).Edit(id)).Model).Username);

            // Only an administrator edits
            Assert.IsInstanceOf<HttpUnauthorizedResult>(Request(userName).Edit(new UserViewModel { Id = id, IsAdminAccount = true, Active = true }));
            // Read back in a new request, to show that the refused edit stored nothing.
            Assert.IsFalse(Service().GetUserById(id).IsAdminAccount);

            // One edit turns the member into an administrator, deactivates it and sets the
            // address.
            var result = (ContentResult)Request(_administrator).Edit(new UserViewModel { Id = id, IsAdminAccount = true, Active = false, MailingAddress = "3 Lane" });
            Assert.AreEqual("Member information successfully updated", result.Content);
            var user = Service().GetUserById(id);
            Assert.IsTrue(user.IsAdminAccount);
            Assert.IsFalse(user.Active);
            Assert.AreEqual("3 Lane", user.MailingAddress);
        }

        [Test]
        public void Delete_removes_the_user_and_keeps_its_role()
        {
            var userName = Register(false);
            var id = Service().GetUserByName(userName).Id;

            // Neither a member nor a GET request deletes
            Assert.IsInstanceOf<HttpUnauthorizedResult>(Request(userName).Delete(id));
            // Going through the action invoker applies the action's selection attributes, which a
            // direct call skips. The fake request is a GET, so no Delete action answers and
            // InvokeAction returns false.
            var controller = Request(_administrator);
            // Supplies the id a routed request would carry.
            controller.RouteData.Values["id"] = id;
            Assert.IsFalse(controller.ActionInvoker.InvokeAction(controller.ControllerContext, "Delete"));
            Assert.IsNotNull(Service().GetUserById(id));

            // Called directly, so the request method plays no part; the answer carries the deleted
            // user's model.
            Assert.AreEqual(userName, ((UserViewModel)((ViewResult)Request(_administrator).Delete(id)).Model).Username);

            var service = Service();
            Assert.IsNull(service.GetUserByName(userName));
            // The shared Members role survives, because the user-to-role mapping has no cascade to
            // roles.
            Assert.IsNotNull(service.GetUserRoleByRoleName(UserRoleNames.Members));
        }

        [Test]
        public void Service_finds_a_user_by_email_and_reads_its_roles_back()
        {
            var memberName = Register(false);
            var adminName = Register(true);
            var service = Service();
            var member = service.GetUserByEmail(memberName + "@test.com");
            Assert.AreEqual(memberName, member.Username);
            // Each account is expected to pass exactly one of IsMember and IsAdmin, matching the
            // single role Register gave it.
            Assert.IsTrue(member.IsMember());
            Assert.IsFalse(member.IsAdmin());

            var admin = service.GetUserByName(adminName);
            Assert.IsTrue(admin.IsAdmin());
            Assert.IsFalse(admin.IsMember());
        }
    }
}
