/*
 * Registers MVC routes and skips .axd handler requests. The component route is added before the
 * default one because the first matching route wins, so component/getByTypeEquipment/7 binds 7 to
 * idTypeEquipment.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Melrovio.DallaTra.Portal
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "GetComponentsByTypeEquipment",
                url: "component/getByTypeEquipment/{idTypeEquipment}",
                defaults: new { controller = "component", action = "getByTypeEquipment", id = UrlParameter.Optional }
            );

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { id = UrlParameter.Optional }
            );
        }
    }
}
