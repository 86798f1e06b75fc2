/*
 * Builds UserController with its services by hand and leaves every other controller to the default
 * factory. The user service runs over one NHibernate session per request, kept in the request's
 * Items, so every service created during that request shares it. EndRequest disposes that session
 * and must run once the request is over, as MvcApplication and the tests do.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using NHibernate;
using Pelnevik.Data.Infrastructure;
using Pelnevik.Domain.Users;
using Pelnevik.Services.Security;
using Pelnevik.Services.Users;
using Pelnevik.Web.Controllers;

namespace Pelnevik.Web
{
    /// <summary>
    /// Creates UserController over the real services; the controllers of one request share one session
    /// </summary>
    public class ControllerFactory : DefaultControllerFactory
    {
        private readonly ISessionFactory _sessionFactory;

        public ControllerFactory(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public override IController CreateController(RequestContext requestContext, string controllerName)
        {
            // Compared without regard to case, so "user" from a route matches too.
            if (!string.Equals(controllerName, "User", StringComparison.OrdinalIgnoreCase))
                return base.CreateController(requestContext, controllerName);

            return new UserController(CreateUserService(requestContext.HttpContext));
        }

        // The user service of a request, over the session that the request's controllers share
        public IUserService CreateUserService(HttpContextBase httpContext)
        {
            // The first call in a request opens the session; later calls in the same request reuse
            // it.
            var session = httpContext.Items[typeof(ISession)] as ISession;
            if (session == null)
            {
                session = _sessionFactory.OpenSession();
                httpContext.Items[typeof(ISession)] = session;
            }
            return new UserService(new Repository<User>(session), new Repository<UserRole>(session),
                                   new EncryptionService(), httpContext);
        }

        public static void EndRequest(HttpContextBase httpContext)
        {
            var session = httpContext.Items[typeof(ISession)] as ISession;
            // A request that never built a user service has no session to dispose.
            if (session != null)
                session.Dispose();
        }
    }
}
