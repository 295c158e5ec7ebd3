/*
 * Builds the route table that Application_Start installs, mapping URL paths to a controller and
 * action.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SiteSylaVex
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // An empty path falls back to IndexController.Index, and id may be left out.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Index", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
