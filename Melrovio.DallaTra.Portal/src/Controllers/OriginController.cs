/*
 * Provides Web API actions to fetch, list, create, edit and delete origins, each building a new
 * OriginService for the call and returning its result or the input as JSON. Failures are logged at
 * ERROR with the exception message only and answered with 400 Bad Request. Create and edit forward
 * an ExistingEntityByIdException message to the caller. Every other exception, including any from
 * get, list and delete, yields the same generic text.
 */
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
        /// <summary>
        /// Takes no dependencies; each action creates its service itself instead of having it
        /// injected.
        /// </summary>
        public OriginController()
        {
        }

        /// <summary>
        /// Without a verb attribute, the "get" name prefix makes this action answer GET requests.
        /// </summary>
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
        public IHttpActionResult create(Origin origin)
        {
            try
            {
                new OriginService().Create(origin);

                return Json(origin);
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
        public IHttpActionResult edit(Origin origin)
        {
            try
            {
                new OriginService().Edit(origin);

                return Json(origin);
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

        /// <summary>
        /// Only the general catch exists here, so even an ExistingEntityByIdException reaches the
        /// client as the generic message; on success the id is echoed back.
        /// </summary>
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
