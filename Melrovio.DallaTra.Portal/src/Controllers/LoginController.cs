/*
 * Reports the current user's permissions to the portal. getUser accepts the request when the
 * caller is authenticated, or when a user name is configured under the "UserNameAF" setting. In
 * both cases it looks up permissions from the Windows identity supplied by IAuthorizeService. Any
 * failure, including neither condition holding, is logged and answered with a 400 carrying a
 * generic message.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System;
using System.Web;
using System.Web.Http;
using FileConfig = Melrovio.DallaTra.Configuration.FileConfig;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class LoginController : ApiController
    {
        private readonly IAuthorizeService _authService;
        private readonly ISecurityService _securityService;

        public LoginController(IAuthorizeService authService, ISecurityService securityService)
        {
            _authService = authService;
            _securityService = securityService;
        }

        [HttpGet, ActionName("getUser")]
        public IHttpActionResult getUser()
        {
            try
            {
                // Read before the checks so the configured name can act as the fallback when the
                // request is not authenticated.
                string userSaved = GetUserSaved();
                if (User.Identity.IsAuthenticated)
                {
                    FWLog.DoLog($"Usuário: {HttpContext.Current.User?.Identity?.Name}");
                    // Permissions come from the Windows identity the authorize service provides,
                    // not from the logged user name.
                    var user = _securityService.GetPermissionsUser(_authService.GetWindowsIdentity());
                    return Json(new ResponseWrapper<UserAF>(user));
                }
                else if (!String.IsNullOrEmpty(userSaved))
                {
                    // Although this branch is reached through the saved name, the lookup still
                    // uses the Windows identity, exactly as above.
                    var user = _securityService.GetPermissionsUser(_authService.GetWindowsIdentity());
                    return Json(new ResponseWrapper<UserAF>(user));
                }
                else
                {
                    // Thrown only to reach the catch below, which logs this text. The caller sees
                    // only the generic message.
                    throw new Exception("Usuário não autenticado.");
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao logar: {ex.Message}");
                return BadRequest("Exceção inesperada.");
            }
        }

        private string GetUserSaved()
        {
            try
            {
                var user = FileConfig.ConfigFile.GetAppSetting("UserNameAF");
                return user;
            }
            catch (Exception)
            {
                // Any failure reading the setting counts as no saved user, so getUser falls
                // through to the unauthenticated error instead of failing here.
                return String.Empty;
            }
        }
    }
}
