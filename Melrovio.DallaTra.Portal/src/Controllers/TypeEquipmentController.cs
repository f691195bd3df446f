/*
 * Exposes a single Web API GET action that lists all equipment types from a new
 * TypeEquipmentService as JSON, logging any exception's message at ERROR and answering with 400
 * Bad Request and a generic message.
 */
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class TypeEquipmentController : ApiController
    {
        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                IEnumerable<TypeEquipment> typeEquipments = new TypeEquipmentService().FindAll();
                return Json(typeEquipments);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção Inesperada.");
            }

        }
    }
}
