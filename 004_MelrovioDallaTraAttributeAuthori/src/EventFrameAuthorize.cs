using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Util;
using System;
using System.Web;

namespace Melrovio.DallaTra.AttributeAuthorizes
{
    public class EventFrameAuthorize : Attribute
    {
        public string Role { get; set; }
        /// <summary>
        /// The permission check runs inside the constructor, so it happens whenever an instance is
        /// created and throws UnauthorizedException rather than returning false.
        /// </summary>
        public EventFrameAuthorize()
        {
            HttpContext httpContext = HttpContext.Current;

            if (!this.AuthorizeCore(httpContext))
            {
                throw new UnauthorizedException(MessageException.UnauthorizedException());
            }
        }
        public EventFrameAuthorize(string Role)
        {
            // Role must be set before AuthorizeCore runs, otherwise the check falls through to the
            // read-permission branch.
            this.Role = Role;
            HttpContext httpContext = HttpContext.Current;

            if (!this.AuthorizeCore(httpContext))
            {
                throw new UnauthorizedException(MessageException.UnauthorizedException());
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
