/*
 * Handles signing in and out, registration, users editing their own profile, and
 * administrator-only listing, editing and deleting of accounts. The injected user service is the
 * controller's only state, and every action that touches accounts goes through it. The signed-in
 * user is found by looking up the current request's identity name. Administrator checks load that
 * user again in each action that needs them, so a change to the admin flag applies on the next
 * request. Sign-in checks credentials first and only then loads the account and tests whether it
 * is active.
 */
using System.Linq;
using System.Web.Mvc;
using Pelnevik.Services.Users;
using Pelnevik.Web.Models;
using Pelnevik.Domain.Users;
using System;

namespace Pelnevik.Web.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// Set once in the constructor; actions that read or change accounts go through it.
        /// </summary>
        private readonly IUserService _userService;

        public UserController(IUserService userService)
        {
            _userService = userService;
        }

        // GET: /User/
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult LogOn()
        {
            return View();
        }

        [HttpPost]
        public ActionResult LogOn(LogOnModel model)
        {


            if (ModelState.IsValid)
            {
                // Trimming before both validation and the lookup by name keeps the two calls on
                // the same name, so " user1 " and "user1" resolve to one account.
                model.UserName = model.UserName.Trim();
                var user = new User { Username = model.UserName, Password = model.Password };
                User authenticated;

                // Validation only answers yes or no, so the full record is loaded by name after it
                // passes.
                if (_userService.ValidateUser(user))
                {
                    authenticated = _userService.GetUserByName(model.UserName);
                    // An inactive account is turned away even with correct credentials, before
                    // SignIn is ever reached.
                    if (!authenticated.Active)
                    {
                        ModelState.AddModelError("", "Your account is not active now");
                        return View();
                    }
                    // Passes the stored record rather than the one built from the form, so the
                    // service sees stored fields such as Id and Active.
                    _userService.SignIn(HttpContext, authenticated, model.RememberMe);

                    return RedirectToAction("Index", "Home");
                }
                else
                {
                    // One message covers both an unknown name and a wrong password, so the reply
                    // doesn't show which one failed.
                    ModelState.AddModelError("", "We didn't recognize the user name or password you entered.");
                    return View();
                }
            }
            else
            {
                return View();
            }
        }

        public ActionResult Register()
        {
            var model = new RegisterModel();
            return View(model);
        }

        [HttpPost]
        public ActionResult Register(RegisterModel model)
        {
            // A user name that already exists fails the same way as invalid input and gets the
            // generic message below.
            if (ModelState.IsValid && _userService.GetUserByName(model.UserName) == null)
            {
                // Only an administrator, or the first one while there is none, sets the rights and the status
                var setByAdministrator = IsAdministrator() || !_userService.GetUsers().Any(x => x.IsAdminAccount);
                // Without administrator rights, Active is forced to true and IsAdminAccount to
                // false whatever the form sent. For example, a visitor posting IsAdminAccount=true
                // and Active=false while an admin exists gets false and true.
                var userinfo = new User
                {
                    UserGuid = Guid.NewGuid(),
                    Email = model.Email,
                    Username = model.UserName,
                    Password = model.Password,
                    PasswordFormat = PasswordFormat.Clear,
                    PasswordSalt = "",
                    Active = setByAdministrator ? model.Active : true,
                    IsAdminAccount = setByAdministrator && model.IsAdminAccount,
                    CreatedOnUtc = DateTime.UtcNow,
                    MailingAddress = model.MailingAddress
                };
                _userService.CreateUser(userinfo);
                // Plain text instead of a view, so the caller gets only this message.
                return Content("Member creation success");
            }
            else
            {
                return Content("Invalid input, please correct it.");
            }
        }

        public ActionResult LogOut()
        {
            _userService.SignOut();
            return RedirectToAction("Index", "Home");
        }

       
        public ActionResult Profile()
        {
            var userViewModel = new UserViewModel();

            var user = _userService.GetUserByName(HttpContext.User.Identity.Name);
            // When no user matches the name, the empty view model is shown instead of an error.
            if (user != null)
            {
                userViewModel = new UserViewModel
                {
                    Id = user.Id,
                    Username = user.Username,
                    Email = user.Email,
                    Password = user.Password,
                    IsAdminAccount = user.IsAdminAccount,
                    MailingAddress = user.MailingAddress,
                    LastLoginDateUtc = user.LastLoginDateUtc,
                    CreatedOnUtc = user.CreatedOnUtc
                };
            }

            return View(userViewModel);
        }

        [HttpPost]
        public ActionResult Profile(UserViewModel model)
        {
            if (ModelState.IsValid)
            {
                var user = _userService.GetUserById(model.Id);
                // The update goes ahead only when the record found by the posted Id has the
                // signed-in user's name. Only Email and MailingAddress are copied, so other posted
                // fields are ignored.
                if (user != null && user.Username == HttpContext.User.Identity.Name)
                {
                    user.Email = model.Email;
                    user.MailingAddress = model.MailingAddress;
                    _userService.UpdateUser(user);
                    return Content("Profile information successfully updated");
                }
            }
            return Content("Sorry! unable to update profile");
        }

        public ActionResult MenuView()
        {
            var showAdminMenu = false;
            // An empty or null name skips the lookup and leaves the admin menu off.
            if (!string.IsNullOrEmpty(HttpContext.User.Identity.Name))
            {
                var user = _userService.GetUserByName(HttpContext.User.Identity.Name);
                if (user != null)
                {
                    if (user.IsAdminAccount)
                    {
                        showAdminMenu = true;
                    }
                }
            }
            // The boolean itself is the partial view's model.
            return PartialView("_menuView", showAdminMenu);
        }

        public ActionResult UserList()
        {
            if (!IsAdministrator())
                return new HttpUnauthorizedResult();

            // ToList fetches all users once, so the projection into view models runs in memory.
            var users = _userService.GetUsers().ToList().Select(
                                x => new UserViewModel
                                    {
                                        Id = x.Id,
                                        Username = x.Username,
                                        Email = x.Email,
                                        Password = x.Password,
                                        IsAdminAccount = x.IsAdminAccount,
                                        MailingAddress = x.MailingAddress,
                                        LastLoginDateUtc = x.LastLoginDateUtc,
                                        CreatedOnUtc = x.CreatedOnUtc,
                                        Active = x.Active
                                    });
            return View(users);
        }

        // GET: /User/Edit/5
        public ActionResult Edit(int id)
        {
            if (!IsAdministrator())
                return new HttpUnauthorizedResult();

            var user = _userService.GetUserById(id);
            if (user == null)
                return HttpNotFound();

            var userViewModel = new UserViewModel
            {
                Id = user.Id,
                Username = user.Username,
                Email = user.Email,
                Password = user.Password,
                IsAdminAccount = user.IsAdminAccount,
                MailingAddress = user.MailingAddress,
                LastLoginDateUtc = user.LastLoginDateUtc,
                CreatedOnUtc = user.CreatedOnUtc,
                Active = user.Active
            };

            return View(userViewModel);
        }

        [HttpPost]
        public ActionResult Edit(UserViewModel model)
        {
            // The check is repeated on the POST because the GET action's check doesn't cover a
            // form posted directly.
            if (!IsAdministrator())
                return new HttpUnauthorizedResult();

            if (ModelState.IsValid)
            {
                var user = _userService.GetUserById(model.Id);
                if (user != null)
                {
                    // Username, Email and Password are not copied back, so an administrator edit
                    // changes only rights, status and address.
                    user.IsAdminAccount = model.IsAdminAccount;
                    user.Active = model.Active;
                    user.MailingAddress = model.MailingAddress;

                    _userService.UpdateUser(user);
                    return Content("Member information successfully updated");
                }
            }

            return Content("Sorry! unable to update Member information");
        }

        // POST: /User/Delete/5
        [HttpPost]
        public ActionResult Delete(int id)
        {
            if (!IsAdministrator())
                return new HttpUnauthorizedResult();

            var user = _userService.GetUserById(id);
            if (user == null)
                return HttpNotFound();

            // The record was loaded before DeleteUser, so its values can still fill the
            // confirmation view after the account is removed.
            _userService.DeleteUser(id);
            var userViewModel = new UserViewModel
            {
                Id = user.Id,
                Username = user.Username,
                Email = user.Email,
                Password = user.Password,
                IsAdminAccount = user.IsAdminAccount,
                MailingAddress = user.MailingAddress,
                LastLoginDateUtc = user.LastLoginDateUtc,
                CreatedOnUtc = user.CreatedOnUtc,
                Active = user.Active
            };

            return View(userViewModel);
        }

        // Whether the signed-in user has an administrator account, as the menu tells it
        private bool IsAdministrator()
        {
            // A name that matches no user, such as an empty one, counts as not an administrator.
            var user = _userService.GetUserByName(HttpContext.User.Identity.Name);
            return user != null && user.IsAdminAccount;
        }
    }
}
