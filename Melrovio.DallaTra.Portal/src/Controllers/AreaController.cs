/*
 * Exposes create, read, update and delete for areas as Web API actions, each a thin wrapper around
 * IAreaService. Every action forwards its call, returns the service result or the echoed input as
 * JSON, and turns any exception into a 400 response. Each failure is logged by message only. A
 * duplicate-key ExistingEntityByIdException from create or edit passes its own message to the
 * client, while every other failure gets one fixed generic text. No state is kept beyond the
 * injected service.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class AreaController : ApiController
    {
        private readonly IAreaService _areaService;

        /// <summary>
        /// There is no parameterless constructor, so Web API can build this controller only through
        /// a registered dependency resolver that supplies the service.
        /// </summary>
        public AreaController(IAreaService areaService)
        {
            _areaService = areaService;
        }

        /// <summary>
        /// With no verb attribute, Web API infers GET from the name prefix; the same rule maps
        /// delete below to DELETE.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var area = _areaService.GetById(id);
                return Json(area);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var areas = _areaService.FindAll();
                return Json(areas);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Area area)
        {
            try
            {
                _areaService.Create(area);
                // Echoes the posted object back rather than reloading it from the service.
                return Json(area);
            }
            catch (ExistingEntityByIdException ex)
            {
                // Reached when the service rejects the area as already existing; that message goes
                // to the client as is, instead of the generic text.
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Area area)
        {
            try
            {
                _areaService.Edit(area);
                return Json(area);
            }
            catch (ExistingEntityByIdException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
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
                _areaService.Delete(id);
                // Returns the requested id, not the deleted entity, as confirmation.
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
