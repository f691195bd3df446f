using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service;
using System;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class OriginController : ApiController
    {
        public OriginController()
        {
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                Origin origin = new OriginService().GetOriginById(id);
                return Json(origin);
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
                var origins = new OriginService().Get();
                return Json(origins);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Origin obj)
        {
            try
            {
                new OriginService().Create(obj);

                return Json(obj);
            }
            catch (ExistingEntityByIdException exc)
            {
                FWLog.DoLog(LogLevel.ERROR, exc.Message);
                return BadRequest(exc.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Origin obj)
        {
            try
            {
                new OriginService().Edit(obj);

                return Json(obj);
            }
            catch (ExistingEntityByIdException exc)
            {
                FWLog.DoLog(LogLevel.ERROR, exc.Message);
                return BadRequest(exc.Message);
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
                new OriginService().Delete(id);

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
