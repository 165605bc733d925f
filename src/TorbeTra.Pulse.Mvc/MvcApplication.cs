using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Routing;

namespace TorbeTra.Pulse.Mvc
{
    public class MvcApplication : global::Pulse.Web.UI.MvcApplication
    {
        /*================================================================================
        Fields
        ================================================================================*/
        private Configuration _config = new Configuration();

        /*================================================================================
        Startup / Initialization
        ================================================================================*/

        public override void Init()
        {
            // Subscribed before base.Init so this handler sees every request.
            this.BeginRequest += new EventHandler(MvcApplication_BeginRequest);
            base.Init();
            this.RegisterRoutes(RouteTable.Routes);
        }

        private void MvcApplication_BeginRequest(object sender, EventArgs e)
        {
            // Lowercased, so the route constants must be lowercase and start with "~/".
            string requestPath = this.Request.AppRelativeCurrentExecutionFilePath.ToLower();
            // The disabled check runs first, so a disabled route answers 404 even when expired.
            if (this.IsDisabledRoute(requestPath))
            {
                this.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                this.Response.End();
                return;
            }
            if (this.IsLimitedRoute(requestPath))
            {
                this.Response.StatusCode = (int)System.Net.HttpStatusCode.PaymentRequired;
                this.Response.End();
                return;
            }

            // TrimEnd turns the root "/" into "", giving "/Service.FeedbackExplorer". Example:
            // "/app/Service.FeedbackExplorer/x" redirects to
            // "/app/Feedback/Service.FeedbackExplorer/x".
            var appPath = this.Request.ApplicationPath.TrimEnd('/');
            string path = this.Request.RawUrl;
            string searchFor = appPath + "/Service.FeedbackExplorer";
            if (path.StartsWith(searchFor, StringComparison.OrdinalIgnoreCase))
            {
                path = appPath + "/Feedback/Service.FeedbackExplorer" + path.Substring(searchFor.Length);
                this.Response.Redirect(path);
            }
        }

        private void RegisterRoutes(RouteCollection routes)
        {
            // Maps "Error/402" to the controller's licence message.
            this.InsertRoute(routes, "TorbeTraError", "Error/402", new { controller = "TorbeTra", action = "Error", id = "402" });
        }

        /*================================================================================
        Private methods
        ================================================================================*/
        private bool IsDisabledRoute(string requestPath)
        {
            // Each configuration read may trigger an HTTP fetch once the cache is older than five
            // minutes.
            return this.IsRoute(requestPath, "~/settings/authentication") && !_config.IsEnterprise;
        }

        private bool IsLimitedRoute(string requestPath)
        {
            return IsRoute(requestPath, "~/streams") && _config.IsExpired;
        }

        private bool IsRoute(string requestPath, string[] routes)
        {
            foreach (var route in routes)
            {
                if (IsRoute(requestPath, route))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsRoute(string requestPath, string route)
        {
            // Matches the route itself or a subpath: "~/streams" matches "~/streams/a" but not
            // "~/streamsx".
            return (requestPath == route || requestPath.StartsWith(route + "/"));
        }
    }
}
