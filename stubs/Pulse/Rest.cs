// Stand-in for Pulse's REST layer: routes a request to the service method whose [RestOperation] matches it,
// with JSON in and out. Pulse's sign-in is not rebuilt: see PulseContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Web;
using System.Web.Routing;
using System.Web.Script.Serialization;

namespace Pulse.Services
{
    public enum AuthenticationRequirement
    {
        Anonymous
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AuthenticationRequirementAttribute : Attribute
    {
        public AuthenticationRequirementAttribute(AuthenticationRequirement requirement)
        {
            this.Requirement = requirement;
        }

        public AuthenticationRequirement Requirement { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RestOperationAttribute : Attribute
    {
        public RestOperationAttribute(string verb, string template)
        {
            this.Verb = verb;
            this.Template = template;
        }

        public string Verb { get; private set; }
        public string Template { get; private set; }
    }
}

namespace Pulse.Services.Rest
{
    public abstract class RestException : Exception
    {
        public abstract System.ServiceModel.Channels.Message GetMessage();

        protected System.ServiceModel.Channels.Message CreateTextMessage(string text)
        {
            return System.ServiceModel.Channels.Message.CreateMessage(MessageVersion.None, "", text);
        }
    }

    public class RestContext
    {
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class RestAbort
    {
        public void NotFound()
        {
            throw new HttpException(404, "Not Found");
        }

        public void Forbidden()
        {
            throw new HttpException(403, "Forbidden");
        }

        public void AccessDenied()
        {
            throw new HttpException(401, "Access Denied");
        }
    }

    public abstract class RestService
    {
        private RestAbort _abort = new RestAbort();
        private Backend _backend = new Backend();

        protected RestContext RestContext
        {
            get { return (RestContext)HttpContext.Current.Items[typeof(RestContext)]; }
        }

        protected RestAbort Abort
        {
            get { return _abort; }
        }

        protected Backend Backend
        {
            get { return _backend; }
        }
    }

    public class HttpHandlerRouteHandler : IRouteHandler
    {
        private IHttpHandler _handler;

        public HttpHandlerRouteHandler(IHttpHandler handler)
        {
            _handler = handler;
        }

        public IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
        {
            return _handler;
        }
    }

    public static class RestServiceFactory
    {
        public static IHttpHandler CreateIIsRawListener(string name, RestService service)
        {
            return new RestHandler(name, service);
        }
    }

    internal class RestHandler : IHttpHandler
    {
        private string _name;
        private RestService _service;

        public RestHandler(string name, RestService service)
        {
            _name = name;
            _service = service;
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var json = new JavaScriptSerializer();
            try
            {
                var path = context.Request.AppRelativeCurrentExecutionFilePath.Substring(_name.Length + 2);
                var restContext = new RestContext();
                var method = this.FindOperation(context.Request.HttpMethod, path, restContext);
                if (method == null)
                {
                    throw new HttpException(404, "Not Found");
                }

                var requirement = method.GetCustomAttribute<AuthenticationRequirementAttribute>();
                if ((requirement == null || requirement.Requirement != AuthenticationRequirement.Anonymous) &&
                    PulseContext.Current.SecurityContext.Account == null)
                {
                    throw new HttpException(401, "Unauthorized");
                }

                context.Items[typeof(RestContext)] = restContext;
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var arguments = method.GetParameters().Select(p => json.Deserialize(body, p.ParameterType)).ToArray();
                var result = method.Invoke(_service, arguments);
                context.Response.ContentType = "application/json";
                context.Response.Write(json.Serialize(result));
            }
            catch (Exception exception)
            {
                var e = exception;
                while (e is TargetInvocationException)
                {
                    e = e.InnerException;
                }

                if (e is RestException)
                {
                    var message = ((RestException)e).GetMessage();
                    var property = (HttpResponseMessageProperty)message.Properties[HttpResponseMessageProperty.Name];
                    context.Response.StatusCode = (int)property.StatusCode;
                    context.Response.StatusDescription = property.StatusDescription;
                    context.Response.Write(message.GetBody<string>());
                }
                else if (e is HttpException)
                {
                    context.Response.StatusCode = ((HttpException)e).GetHttpCode();
                }
                else
                {
                    throw;
                }
            }
        }

        // The service's own class before its base classes, so that its methods hide Pulse's.
        private MethodInfo FindOperation(string verb, string path, RestContext restContext)
        {
            for (var type = _service.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var operation = method.GetCustomAttribute<RestOperationAttribute>();
                    if (operation != null && operation.Verb == verb)
                    {
                        restContext.Parameters = Match(operation.Template, path);
                        if (restContext.Parameters != null)
                        {
                            return method;
                        }
                    }
                }
            }

            return null;
        }

        private static Dictionary<string, string> Match(string template, string path)
        {
            var templateParts = template.Split('/');
            var pathParts = path.Split('/');
            if (templateParts.Length != pathParts.Length)
            {
                return null;
            }

            var parameters = new Dictionary<string, string>();
            for (int i = 0; i < templateParts.Length; i++)
            {
                if (templateParts[i].StartsWith("{"))
                {
                    parameters[templateParts[i].Trim('{', '}')] = pathParts[i];
                }
                else if (!templateParts[i].Equals(pathParts[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return parameters;
        }
    }
}
