/*
 * Sets up MVC routing at application start: .axd resource requests are skipped, and other paths
 * map to controller/action/id, with action defaulting to Index and id optional.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace RelatorioIntegracao
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { action = "Index", id = UrlParameter.Optional });
        }
    }
}
