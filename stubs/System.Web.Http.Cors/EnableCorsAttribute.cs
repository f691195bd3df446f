// Stand-in for EnableCorsAttribute of the NuGet package Microsoft.AspNet.WebApi.Cors, which no registry here
// serves. Only the global form is used (006 WebApiConfig.cs passes it to config.EnableCors), so it is a plain
// policy object, not placed on controllers: origins, headers and methods are "*" or comma lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Http.Cors
{
    public class EnableCorsAttribute
    {
        private readonly List<string> origins;
        private readonly List<string> headers;
        private readonly List<string> methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            // A browser's Origin never ends with '/', a configured URL may.
            this.origins = Split(origins).Select(o => o.TrimEnd('/')).ToList();
            this.headers = Split(headers);
            this.methods = Split(methods);
        }

        public bool SupportsCredentials { get; set; }

        internal bool AnyOrigin => origins.Contains("*");

        internal bool AllowsOrigin(string origin) => AnyOrigin || origins.Contains(origin, StringComparer.OrdinalIgnoreCase);

        internal bool AllowsMethod(string method) => methods.Contains("*") || methods.Contains(method, StringComparer.OrdinalIgnoreCase);

        internal bool AllowsHeaders(IEnumerable<string> requested) =>
            headers.Contains("*") || requested.All(h => headers.Contains(h, StringComparer.OrdinalIgnoreCase));

        internal static List<string> Split(string list) =>
            (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }
}
