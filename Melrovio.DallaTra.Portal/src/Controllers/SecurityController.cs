/*
 * Serves POST endpoints for managing security identities and user mappings. Lookups and changes go
 * to an injected ISecurityService, and domain user searches go to an injected IUserService. Each
 * action reads its input from the request body and returns the service result as JSON. On any
 * exception it logs at INFO level and answers with 400 Bad Request. The add and remove actions
 * wrap their results in a ResponseEvent carrying an Ok status and a confirmation message, while
 * the query actions return bare lists or a boolean. Some actions pass the exception message to the
 * caller, and the rest return a fixed generic text.
 */
using Melrovio.DallaTra.Enum;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class SecurityController : ApiController
    {
        /// <summary>
        /// Both services arrive through the constructor, so the Web API dependency resolver must be
        /// able to supply them; the controller keeps them unchanged for its lifetime.
        /// </summary>
        private readonly ISecurityService _securityService;
        private readonly IUserService _userService;

        public SecurityController(ISecurityService securityService, IUserService userService)
        {
            _securityService = securityService;
            _userService = userService;
        }

        [HttpPost]
        [ActionName("getSecurityIdentities")]
        public IHttpActionResult GetSecurityIdentities(RequestIdentity request)
        {
            try
            {
                // A null request body makes request.Name throw, and the catch below turns that
                // into a 400 whose text is the exception message.
                List<SecurityIdentityAF> securityIdentityAFs =  _securityService.GetSecurityIdentityAFs(request.Name);

                return Json(securityIdentityAFs);
            }
            catch (Exception ex)
            {
                // Failures here are logged at INFO, not ERROR, and the raw exception message goes
                // back to the client, unlike GetUsers and the add, remove and permission actions.
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.GetSecurityIdentities {ex.Message}. {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            
        }

        [HttpPost]
        [ActionName("getSecurityIdentitiesWithUserNames")]
        public IHttpActionResult GetSecurityIdentitiesWithUserNames(RequestIdentity request)
        {
            try
            {
                // Same input and response type as GetSecurityIdentities, but it calls a different
                // service method.
                List<SecurityIdentityAF> securityIdentityAFs = _securityService.GetSecurityIdentitiesWithUserNames(request.Name);

                return Json(securityIdentityAFs);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.GetSecurityIdentitiesWithUserNames {ex.Message}. {ex.StackTrace}");
                return BadRequest(ex.Message);
            }

        }

        [HttpPost]
        [ActionName("UpdateSecurityIdentity")]
        public IHttpActionResult UpdateSecurityIdentity(SecurityIdentityAF securityIdentityAF)
        {
            try
            {
                _securityService.UpdateSecurity(securityIdentityAF);

                // Answers with a fixed confirmation string rather than the updated identity.
                return Json("Atualizado");
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, ex.Message);
                return BadRequest(ex.Message);
            }

        }

        [HttpPost]
        [ActionName("GetUsers")]
        public IHttpActionResult GetUsers(RequestUser request)
        {
            try
            {
                // The user search by name goes to IUserService; this is the only action that uses
                // that dependency.
                List<SecurityMappingAF> securityMappingAFs = _userService.GetDomainUsers(request.Name);

                return Json(securityMappingAFs);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.GetUsers {ex.Message}. {ex.StackTrace}");
                return BadRequest("Exceção inesperada: ");
            }

        }


        [HttpPost]
        [ActionName("addUser")]
        public IHttpActionResult AddUser(SecurityMappingAF securityMappingAF)
        {
            try
            {
                // The service returns a single identity, which becomes the envelope's Data; the Ok
                // status is set only when the call did not throw.
                var securityResult = _securityService.AddUser(securityMappingAF);

                ResponseEvent<SecurityIdentityAF> response = new ResponseEvent<SecurityIdentityAF>();
                response.Status = Enums.StatusResponse.Ok;
                response.Message = "Usuário Inserido com sucesso!";
                response.Data = securityResult;
                return Json(response);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.AddUser {ex.Message}. {ex.StackTrace}");
                return BadRequest("Exceção inesperada: ");
            }

        }

        [HttpPost]
        [ActionName("removeUser")]
        public IHttpActionResult RemoveUser(SecurityMappingAF securityMappingAF)
        {
            try
            {
                // Mirrors AddUser: the returned identity is wrapped with an Ok status and a
                // removal message.
                var securityResult = _securityService.RemoveUser(securityMappingAF);

                ResponseEvent<SecurityIdentityAF> response = new ResponseEvent<SecurityIdentityAF>();
                response.Status = Enums.StatusResponse.Ok;
                response.Message = "Usuário excluído com sucesso!";
                response.Data = securityResult;
                return Json(response);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.RemoveUser {ex.Message}. {ex.StackTrace}");
                return BadRequest("Exceção inesperada: ");
            }

        }



        [HttpPost]
        [ActionName("addIdentity")]
        public IHttpActionResult AddIdentity(SecurityIdentityAF securityIdentityAF)
        {
            try
            {
                // Unlike AddUser, the service returns a list of identities, so the envelope is
                // typed over List<SecurityIdentityAF>.
                var retorno = _securityService.AddIdentity(securityIdentityAF);

                ResponseEvent<List<SecurityIdentityAF>> response = new ResponseEvent<List<SecurityIdentityAF>>();
                response.Status = Enums.StatusResponse.Ok;
                response.Message = "Identidade Inserida com sucesso!";
                response.Data = retorno;
                return Json(response);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.AddIdentity {ex.Message}. {ex.StackTrace}");
                return BadRequest("Exceção inesperada: ");
            }

        }

        [HttpPost]
        [ActionName("hasIdentityPermission")]
        public IHttpActionResult HasIdentityPermission(RequestIdentity request)
        {
            try
            {
                // Returns a bare JSON true or false with no envelope.
                bool hasIdentity = _securityService.HasIdentityPermission(request.Name);

                return Json(hasIdentity);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Erro ao executar a função SecurityController.HasIdentityPermission { ex.Message }. {ex.StackTrace}");
                return BadRequest("Exceção inesperada: ");
            }

        }
    }
}
