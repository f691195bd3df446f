/*
 * Configures Web API with CORS taken from the URLApplication app setting, attribute and convention
 * routes under api/, and a JSON-only formatter that camel-cases names and uses local-time dates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Configuration;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Melrovio.DallaTra.Portal
{
    public static class WebApiConfig
    {
        public static string URLApp
        {
            get
            {
                try
                {
                    return ConfigurationManager.AppSettings["URLApplication"];
                }
                catch (Exception)
                {
                    // A failure to read the setting falls back to any origin. A missing key yields
                    // null instead, which Register treats the same way.
                    return "*";
                }
            }
        }

        public static string UrlPrefixRelative { get { return "~/api"; } }
        public static void Register(HttpConfiguration config)
        {
            string origins = URLApp;
            bool anyOrigin = string.IsNullOrWhiteSpace(origins) || origins.Trim() == "*";
            EnableCorsAttribute cors = new EnableCorsAttribute(anyOrigin ? "*" : origins, "*", "GET,POST,DELETE");
            // Credentials are allowed only with an explicit origin list, since browsers refuse
            // credentialed responses to a wildcard origin. For example, a setting of " * " trims
            // to * and turns credentials off.
            cors.SupportsCredentials = !anyOrigin;
            config.EnableCors(cors);

            // Web API configuration and services

            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            //JsonMediaTypeFormatterusar camel caser para o mvc
            JsonMediaTypeFormatter jsonFormatter = config.Formatters.JsonFormatter;

            jsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // With the XML formatter removed, clients get JSON even when they ask for XML.
            config.Formatters.Remove(config.Formatters.XmlFormatter);

            jsonFormatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
        }
    }
}
