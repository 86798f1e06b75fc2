/*
 * Serves the home page with its default view; the default route targets it.
 */
using System.Web.Mvc;

namespace Pelnevik.Web.Controllers
{
    public class HomeController : Controller
    {
        // GET: /Home/
        public ActionResult Index()
        {
            return View();
        }
    }
}
