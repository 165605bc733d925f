using Pulse.Services;
using System.Web.Routing;
using Pulse.Services.Rest;
using Pulse;


namespace TorbeTra.Pulse.Mvc.Services
{
    public class MvcApplication : global::Pulse.Web.Services.MvcApplication
    {
        /*================================================================================
        Startup / Initialization
        ================================================================================*/

        public override void Init()
        {
            // The base registers the routes first. Each one is replaced at its own index so that
            // route matching order is unchanged.
            base.Init();
            
            for (int i = 0; i < RouteTable.Routes.Count; i++)
            {
                var r = RouteTable.Routes[i] as Route;
                if (r.Url == "streams/{*pathInfo}")
                {
                    // Binds the route to this assembly's service subclass so its overridden
                    // operations run instead of the base ones.
                    var route = new Route("streams/{*pathInfo}", new HttpHandlerRouteHandler(RestServiceFactory.CreateIIsRawListener("streams", new StreamService())));
                    RouteTable.Routes[i] = route;
                }
                else if (r.Url == "access/{*pathInfo}")
                {
                    var route = new Route("access/{*pathInfo}", new HttpHandlerRouteHandler(RestServiceFactory.CreateIIsRawListener("access", new AccessService())));
                    RouteTable.Routes[i] = route;
                }
            }
        }
    }
}
