// Stand-in for the EnableCors extension of the NuGet package Microsoft.AspNet.WebApi.Cors, which no registry
// here serves. Like the package, it sits in namespace System.Web.Http; only the global form
// config.EnableCors(policy) is used (006 WebApiConfig.cs): it adds the CORS handler to config.MessageHandlers.
using System.Web.Http.Cors;

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicy)
        {
            if (httpConfiguration == null) throw new ArgumentNullException(nameof(httpConfiguration));
            if (defaultPolicy == null) throw new ArgumentNullException(nameof(defaultPolicy));
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicy));
        }
    }
}
