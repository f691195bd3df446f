using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Util;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Melrovio.DallaTra.AttributeAuthorizes
{
    /// <summary>
    /// Checks the caller's permission on event frames for each request to the controller or
    /// action it marks; a caller without it gets 401 with the unauthorized message.
    /// </summary>
    public class EventFrameAuthorize : AuthorizationFilterAttribute
    {
        public string Role { get; set; }

        public EventFrameAuthorize()
        {
        }

        public EventFrameAuthorize(string role)
        {
            this.Role = role;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!this.AuthorizeCore(HttpContext.Current))
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, MessageException.UnauthorizedException());
            }
        }

        protected bool AuthorizeCore(HttpContext httpContext)
        {
            // A null Role means only read permission is required.
            if (this.Role == null)
            {
                return new AuthorizeService().GetReadPermissionEventFrames(null);
            }
            else
            {
                return new AuthorizeService().GetRolePermissionEventFrames(Role, null);
            }
        }
    }
}
