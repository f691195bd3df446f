/*
 * Runs the application's startup sequence and turns on session state for Web API requests, which
 * the framework leaves off. Application_PostAuthorizeRequest marks requests under ~/api as needing
 * session. Application_PostMapRequestHandler then swaps in a handler that implements
 * IRequiresSessionState, so the session module acts on that request.
 */
using Melrovio.DallaTra.Service.Singleton;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using Unity;

namespace Melrovio.DallaTra.Portal
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Runs before the queue handler is resolved below, because resolving IQueueHandler
            // needs its mapping to be in the container.
            UnityConfig.RegisterComponents();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            IQueueHandler queueHandler = UnityConfig.Container.Resolve<IQueueHandler>();
            queueHandler.StartCheckingQueue();
        }

        protected void Application_PostAuthorizeRequest()
        {
            if (IsWebApiRequest())
            {
                HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);
            }
        }

        /// <summary>
        /// Mono's session module looks only at whether the handler is IRequiresSessionState, so the
        /// behaviour set above needs the Web API handler swapped for one that is.
        /// </summary>
        protected void Application_PostMapRequestHandler()
        {
            if (HttpContext.Current.Handler is HttpControllerHandler && !(HttpContext.Current.Handler is IRequiresSessionState))
            {
                HttpContext.Current.Handler = new SessionControllerHandler(HttpContext.Current.Request.RequestContext.RouteData);
            }
        }

        private class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            /// <summary>
            /// Passes the route data through, so the Web API pipeline dispatches exactly as the
            /// replaced handler would have.
            /// </summary>
            public SessionControllerHandler(RouteData routeData) : base(routeData) { }
        }

        private bool IsWebApiRequest()
        {
            // Compares the app-relative path, for example ~/api/action/list, with the ~/api prefix
            // that also begins the DefaultApi route.
            return HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath.StartsWith(WebApiConfig.UrlPrefixRelative);
        }
    }
}
