/*
 * Exposes create, read, update and delete endpoints for Acao entities over Web API. Each operation
 * goes to the injected IActionService and the result comes back as JSON. Every action traps
 * exceptions, logs the message through FWLog and answers 400 Bad Request. Only an
 * ExistingEntityByIdException from create or edit passes its own message to the client; every
 * other failure is hidden behind one generic text.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Web;
using System.Web.Http;
using static Melrovio.DallaTra.Log.core.log.FWLog;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class ActionController : ApiController
    {
        /// <summary>
        /// Supplied by the Unity resolver. IActionService is registered as a singleton, so this one
        /// instance is shared by every request.
        /// </summary>
        private readonly IActionService _actionService;

        public ActionController(IActionService actionService)
        {
            _actionService = actionService;
        }

        /// <summary>
        /// Has no verb attribute, so Web API infers GET from the name prefix; it is reached as
        /// api/action/get/{id}.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var action = _actionService.GetById(id);
                return Json(action);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var actions = _actionService.FindAll();
                return Json(actions);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção Inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Acao action)
        {
            try
            {
                _actionService.Create(action);
                return Json(action);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Acao action)
        {
            try
            {
                _actionService.Edit(action);
                return Json(action);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        /// <summary>
        /// Like get, this relies on the verb being inferred from the name prefix, here DELETE. It
        /// echoes the id back as JSON only after the service call returns without throwing.
        /// </summary>
        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _actionService.Delete(id);
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
