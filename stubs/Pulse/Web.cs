// Stand-in for the Pulse host's two ASP.NET applications, which this project's MvcApplications derive from.
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Pulse.Services;
using Pulse.Services.Rest;

namespace Pulse.Web.UI
{
    public class MvcApplication : HttpApplication
    {
        public override void Init()
        {
            base.Init();
            lock (RouteTable.Routes)
            {
                if (RouteTable.Routes["Default"] == null)
                {
                    RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });
                }
            }
        }

        protected void InsertRoute(RouteCollection routes, string name, string url, object defaults)
        {
            lock (routes)
            {
                if (!routes.OfType<Route>().Any(r => r.Url == url))
                {
                    routes.Insert(0, new Route(url, new RouteValueDictionary(defaults), new MvcRouteHandler()));
                }
            }
        }
    }
}

namespace Pulse.Web.Services
{
    public class MvcApplication : HttpApplication
    {
        public override void Init()
        {
            base.Init();
            lock (RouteTable.Routes)
            {
                if (RouteTable.Routes.Count == 0)
                {
                    RouteTable.Routes.Add(new Route("streams/{*pathInfo}", new HttpHandlerRouteHandler(RestServiceFactory.CreateIIsRawListener("streams", new StreamService()))));
                    RouteTable.Routes.Add(new Route("access/{*pathInfo}", new HttpHandlerRouteHandler(RestServiceFactory.CreateIIsRawListener("access", new AccessService()))));
                }
            }
        }
    }
}
