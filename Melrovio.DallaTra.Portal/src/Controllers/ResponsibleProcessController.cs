/*
 * Exposes get, list, create, edit and delete Web API actions for responsible-process records
 * through the injected service, returning results or the submitted object as JSON. All exceptions
 * are caught, logged at FATAL level and turned into 400 responses. Create and edit pass back the
 * message of an ExistingEntityByIdException and use a generic text for anything else.
 */
using System;
using System.Web.Http;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class ResponsibleProcessController : ApiController
    {
        /// <summary>
        /// Injected through the constructor; the controller keeps no state beyond this reference.
        /// </summary>
        private readonly IResponsibleProcessService _responsibleProcessService;

        public ResponsibleProcessController(IResponsibleProcessService responsibleProcessService)
        {
            _responsibleProcessService = responsibleProcessService;
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                var responsibleProcess = _responsibleProcessService.GetById(id);
                // Serialized as the service returns it; this action sends no separate not-found
                // response.
                return Json(responsibleProcess);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var responsibleProcesses = _responsibleProcessService.FindAll();
                return Json(responsibleProcesses);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(ResponsibleProcess responsibleProcess)
        {
            try
            {
                _responsibleProcessService.Create(responsibleProcess);
                // Returns the submitted instance after Create, so any changes the service makes to
                // it appear in the response.
                return Json(responsibleProcess);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                // This handler passes only the message to the logger, not the exception object as
                // the other handlers in this class do.
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(ResponsibleProcess responsibleProcess)
        {
            try
            {
                _responsibleProcessService.Edit(responsibleProcess);
                // As in create, the response is the submitted object, not a fresh read from the
                // service.
                return Json(responsibleProcess);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _responsibleProcessService.Delete(id);
                // Echoes the requested id once Delete returns without throwing.
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
