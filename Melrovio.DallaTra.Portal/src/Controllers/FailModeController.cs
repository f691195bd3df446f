/*
 * Exposes fail-mode records over Web API by handing each request to the injected IFailModeService
 * and returning the result as JSON. Each action wraps its one service call in a try/catch that
 * logs the exception message and turns the failure into a 400 response, so no exception leaves the
 * controller. Only create and edit pass a specific error text to the client, and only for
 * ExistingEntityByIdException. Every other failure gets the same fixed generic message.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class FailModeController : ApiController
    {
        /// <summary>
        /// Set once by the constructor. The controller keeps no other state, so every action relies
        /// on this service.
        /// </summary>
        private readonly IFailModeService _failModeService;

        public FailModeController(IFailModeService failModeService)
        {
            _failModeService = failModeService;
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                // Whatever the service returns for the id is serialized as is, including null.
                var result = _failModeService.GetById(id);
                return Json(result);
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace. The client sees just the
                // generic text.
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                // The full collection from the service is returned in one response, with no
                // paging.
                var results = _failModeService.FindAll();
                return Json(results);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("create")]
        public IHttpActionResult create(FailMode failMode)
        {
            try
            {
                _failModeService.Create(failMode);
                // Returns the object received in the request body as it stands after Create,
                // rather than reloading it from the service.
                return Json(failMode);
            }
            catch (ExistingEntityByIdException ex)
            {
                // This specific catch must stay above the general one, or its message would never
                // reach the caller.
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("edit")]
        public IHttpActionResult edit(FailMode failMode)
        {
            try
            {
                _failModeService.Edit(failMode);
                return Json(failMode);
            }
            catch (ExistingEntityByIdException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                // As in create, the entity exception's own message goes back to the client, while
                // any other failure falls to the generic reply below.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _failModeService.Delete(id);
                // Returns the requested id, not anything from the service.
                return Json(id);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
