/*
 * Serves two plain error pages, each action returning its own default-named view.
 */
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class ErrorController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult _404()
        {
            return View();
        }
    }
}
