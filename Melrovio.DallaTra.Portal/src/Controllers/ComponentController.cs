/*
 * Exposes Web API actions that read, list, create, edit and delete components by passing each
 * request to the injected component service and returning the result as JSON. Every action wraps
 * its single service call in try/catch, logs any exception at FATAL level, and answers with a 400
 * Bad Request rather than letting the error escape. Create and edit send the message of an
 * ExistingEntityByIdException back to the caller. Every other failure gets the same generic text.
 */
using System;
using System.Web.Http;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class ComponentController : ApiController
    {
        /// <summary>
        /// Set once through the constructor and shared by all actions; the controller holds no
        /// other state.
        /// </summary>
        private readonly IComponentService _componentService;

        public ComponentController(IComponentService componentService)
        {
            _componentService = componentService;
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                var component = _componentService.GetById(id);
                // Serializes whatever the service returns as is; this action makes no separate
                // not-found check.
                return Json(component);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var components = _componentService.FindAll();
                return Json(components);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Component component)
        {
            try
            {
                _componentService.Create(component);
                // Echoes back the same instance given to the service, so the response shows it as
                // it stands after Create.
                return Json(component);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Component component)
        {
            try
            {
                _componentService.Edit(component);
                return Json(component);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _componentService.Delete(id);
                // Only the id is echoed back; the deleted entity is not reloaded.
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
