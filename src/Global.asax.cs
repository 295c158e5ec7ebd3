/*
 * Runs once at application start, registering areas first and then the URL routes for controllers.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SiteSylaVex
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
