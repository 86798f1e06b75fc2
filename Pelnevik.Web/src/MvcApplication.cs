/*
 * Starts the web application: sets up forms authentication, the default route and the session
 * factory, then installs ControllerFactory. After every request, it disposes the session that
 * request opened, if any.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Pelnevik.Data.Infrastructure;

namespace Pelnevik.Web
{
    public class MvcApplication : HttpApplication
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // An empty path goes to Home/Index, and id is optional; for example, /User/Edit/5
            // gives the Edit action 5 as its id.
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            // Under Mono the forms timeout stays zero until this is called
            FormsAuthentication.Initialize();
            RegisterRoutes(RouteTable.Routes);
            var sessionFactory = Database.CreateSessionFactory("Pelnevik");
            ControllerBuilder.Current.SetControllerFactory(new ControllerFactory(sessionFactory));
        }

        protected void Application_EndRequest()
        {
            ControllerFactory.EndRequest(new HttpContextWrapper(Context));
        }
    }
}
