/*
 * Provides create, read, update and delete endpoints for events, delegating each operation to the
 * injected event service. Actions return the entity, the list or the echoed identifier as JSON.
 * Every action logs exceptions through FWLog and answers with a 400. Only create and edit pass the
 * ExistingEntityByIdException message through; other failures get a generic text.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Web.Http;


namespace Melrovio.DallaTra.Portal.Controllers
{
    public class EventController : ApiController
    {
        private readonly IEventService _eventService;

        public EventController(IEventService eventService)
        {
            _eventService = eventService;
        }

        /// <summary>
        /// Has no verb or ActionName attribute, so, as with delete, the verb and action come from
        /// Web API's name-based conventions.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var evento = _eventService.GetById(id);
                return Json(evento);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                // Whatever FindAll returns is serialized as is, without being materialized here
                // first.
                var eventos = _eventService.FindAll();
                return Json(eventos);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("create")]
        public IHttpActionResult create(Event evento)
        {
            try
            {
                _eventService.Create(evento);
                // Returns the same object that was posted, so any values the service sets on it
                // during Create appear in the reply.
                return Json(evento);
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

        [HttpPost, ActionName("edit")]
        public IHttpActionResult edit(Event evento)
        {
            try
            {
                _eventService.Edit(evento);
                return Json(evento);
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

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _eventService.Delete(id);
                // Echoes the requested id rather than the deleted entity, so the client learns
                // only which id was processed.
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR , e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }
    }

}
