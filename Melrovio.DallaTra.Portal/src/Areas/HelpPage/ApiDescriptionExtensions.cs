/*
 * Builds an identifier for a Web API route description, used by the help page, by joining the HTTP
 * method with the route path and any query-string keys.
 */
using System.Text;
using System.Web;
using System.Web.Http.Description;

namespace Melrovio.DallaTra.Portal.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    { 
        public static string GetFriendlyId(this ApiDescription description)
        {
            string path = description.RelativePath;
            string[] urlParts = path.Split('?');
            string localPath = urlParts[0];
            string queryKeyString = null;
            // A trailing '?' with nothing after it still takes this branch, so the id ends with a
            // lone underscore.
            if (urlParts.Length > 1)
            {
                string query = urlParts[1];
                string[] queryKeys = HttpUtility.ParseQueryString(query).AllKeys;
                queryKeyString = string.Join("_", queryKeys);
            }

            // Example: GET with "api/Material/{id}?x.y=1" gives "GET-api-Material-id_x-y"; slashes
            // become dashes, braces are dropped, and dots in key names become dashes.
            StringBuilder friendlyPath = new StringBuilder();
            friendlyPath.AppendFormat("{0}-{1}",
                description.HttpMethod.Method,
                localPath.Replace("/", "-").Replace("{", string.Empty).Replace("}", string.Empty));
            if (queryKeyString != null)
            {
                friendlyPath.AppendFormat("_{0}", queryKeyString.Replace('.', '-'));
            }
            return friendlyPath.ToString();
        }
    }
}
