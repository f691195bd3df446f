/*
 * Serves read-only Web API endpoints for attribute and event-frame search data. Each endpoint
 * forwards to IAttributeService or IEventFrameService and returns the service result as JSON.
 * Failures are logged with their message and stack trace, then reported to the client as 400 Bad
 * Request with a generic message, so no exception detail is sent in the response.
 */
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using System;
using System.Web.Http;
using static Melrovio.DallaTra.Log.core.log.FWLog;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class AttributeController : ApiController
    {
        private readonly IAttributeService _attributeService;
        /// <summary>
        /// Registered as a singleton in UnityConfig and shared across requests, unlike the
        /// attribute service, which is built anew on each resolution.
        /// </summary>
        private readonly IEventFrameService _eventFrameService;

        public AttributeController(IAttributeService attributeService, IEventFrameService eventFrameService)
        {
            _attributeService = attributeService;
            _eventFrameService = eventFrameService;
        }

        /// <summary>
        /// ActionName sets the URL segment, so this is reached as api/attribute/getAttributeSystem
        /// rather than by the method name.
        /// </summary>
        [HttpGet]
        [ActionName("getAttributeSystem")]
        public IHttpActionResult getAttributesForSystem()
        {
            try
            {
                var afSystem = _attributeService.GetAttributeSystem();
                return Json(afSystem);
            }
            catch (Exception e)
            {
                // The stack trace goes only to the log; the caller sees just the fixed message
                // returned below.
                DoLog(LogLevel.ERROR, "Erro ao recuperar attributo sistema: " + e.Message + " \n"
                    + e.StackTrace);

                return BadRequest("Exceção Inesperada");
            }
        }

        [HttpGet]
        [ActionName("getParametersForSearchEvents")]
        public IHttpActionResult getParametersForSearchEvents()
        {
            try
            {
                var result = _eventFrameService.GetParametersForSearchEvents();
                return Json(result);
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, "Erro ao carregar paremetros de pesquisa: " +
                    e.Message + "\n " + e.StackTrace);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("getAttributesForCreateEvents")]
        public IHttpActionResult getAttributesForCreateEvents()
        {
            try
            {
                var attributes = _attributeService.GetAttributesAvailableToCreateEvents();
                return Json(attributes);
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, "Erro ao carregar paremetros de pesquisa: " +
                    e.Message + "\n " + e.StackTrace);
                return BadRequest("Exceção inesperada.");
            }
        }

        /// <summary>
        /// The explicit HttpGet and ActionName let this parameterless overload answer
        /// api/attribute/getAttributesForPointInitial. The overload that takes a Guid shares the
        /// action name and is chosen when an id segment is present.
        /// </summary>
        [HttpGet]
        [ActionName("getAttributesForPointInitial")]
        public IHttpActionResult getAttributesForPointInitial()
        {
            try
            {
                var attributes = _attributeService.GetAttributesForPointInitial();
                return Json(attributes);
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, "Erro ao carregar paremetros de pesquisa: " +
                    e.Message + "\n " + e.StackTrace);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult getAttributesForPointInitial(Guid id)
        {
            try
            {
                var attributes = _attributeService.GetAttributesForPointInitial();
                return Json(attributes);
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, "Erro ao carregar paremetros de pesquisa: " +
                    e.Message + "\n " + e.StackTrace);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
