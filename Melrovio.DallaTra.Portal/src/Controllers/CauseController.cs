/*
 * Serves three separate cause collections through one controller: general causes, direct causes
 * and root causes. Each collection has its own injected service and its own get, list, create,
 * edit and delete actions. Every action forwards to its service, returns the result or the echoed
 * input as JSON, and logs the exception message before answering with a 400. Only
 * ExistingEntityByIdException from create and edit has its message passed to the client; all other
 * failures yield a fixed generic text. The three services share no state here, so each collection
 * is handled on its own.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class CauseController : ApiController
    {

        /// <summary>
        /// Backs the unprefixed actions: get, list, create, edit and delete.
        /// </summary>
        private readonly ICauseService _causeService;
        /// <summary>
        /// Used only by the actions in the root-cause region.
        /// </summary>
        private readonly ICauseRootService _causeRootService;
        /// <summary>
        /// Used only by the actions in the direct-cause region.
        /// </summary>
        private readonly ICauseDirectService _causeDirectService;


        /// <summary>
        /// All three services must come from a dependency resolver, since Web API cannot create
        /// this controller without a parameterless constructor.
        /// </summary>
        public CauseController(ICauseService causeService, ICauseRootService causeRootService, ICauseDirectService causeDirectService)
        {
            _causeService = causeService;
            _causeRootService = causeRootService;
            _causeDirectService = causeDirectService;
        }


        /// <summary>
        /// GET is inferred from the get prefix because there is no verb attribute. The same applies
        /// to getCauseDirect and getCauseRoot, while methods prefixed with delete map to DELETE.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var cause = _causeService.GetById(id);
                return Json(cause);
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
                var causes = _causeService.FindAll();
                return Json(causes);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Cause cause)
        {
            try
            {
                // A duplicate reported here surfaces as ExistingEntityByIdException and is
                // answered with its own message; on success the response echoes the posted cause.
                _causeService.Create(cause);
                return Json(cause);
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

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Cause cause)
        {
            try
            {
                // Edit reports ExistingEntityByIdException the same way as create. The catch for
                // it must precede the general catch, which C# enforces.
                _causeService.Edit(cause);
                return Json(cause);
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
                _causeService.Delete(id);
                // Responds with the id that was passed in rather than the removed entity.
                return Json(id);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }

        }

        #region Causa Direta

        /// <summary>
        /// Has no ActionName attribute, so the method name itself is the action name and stays
        /// distinct from the general-cause get.
        /// </summary>
        public IHttpActionResult getCauseDirect(Guid id)
        {
            try
            {
                var cause = _causeDirectService.GetById(id);
                return Json(cause);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("listCauseDirect")]
        public IHttpActionResult listCauseDirect()
        {
            try
            {
                // Lists every direct cause the service returns, serialized as given, with no
                // filtering or paging here.
                var causes = _causeDirectService.FindAll();
                return Json(causes);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("createCauseDirect")]
        public IHttpActionResult createCauseDirect(CauseDirect cause)
        {
            try
            {
                // Follows the same create flow as general causes but stores through the
                // direct-cause service, echoing the posted object on success.
                _causeDirectService.Create(cause);
                return Json(cause);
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

        [HttpPost]
        [ActionName("editCauseDirect")]
        public IHttpActionResult editCauseDirect(CauseDirect cause)
        {
            try
            {
                // Only the direct-cause service is called, so this action never touches a general
                // or root cause.
                _causeDirectService.Edit(cause);
                return Json(cause);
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

        public IHttpActionResult deleteCauseDirect(Guid id)
        {
            try
            {
                // Removal here goes only to the direct-cause service; this controller does not
                // cascade it to the other cause collections.
                _causeDirectService.Delete(id);
                return Json(id);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }

        }
        #endregion

        #region Causa Raiz

        public IHttpActionResult getCauseRoot(Guid id)
        {
            try
            {
                // Root causes follow the same pattern through the root-cause service, with
                // failures logged and answered with the generic message.
                var cause = _causeRootService.GetById(id);
                return Json(cause);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("listCauseRoot")]
        public IHttpActionResult listCauseRoot()
        {
            try
            {
                var causes = _causeRootService.FindAll();
                return Json(causes);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("createCauseRoot")]
        public IHttpActionResult createCauseRoot(CauseRoot cause)
        {
            try
            {
                // Posted root causes go to the root-cause service; a duplicate reported by it
                // returns its own message with a 400 status.
                _causeRootService.Create(cause);
                return Json(cause);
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

        [HttpPost]
        [ActionName("editCauseRoot")]
        public IHttpActionResult editCauseRoot(CauseRoot cause)
        {
            try
            {
                _causeRootService.Edit(cause);
                return Json(cause);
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
        public IHttpActionResult deleteCauseRoot(Guid id)
        {
            try
            {
                // Echoes the id on success; any exception the service throws becomes the generic
                // 400 message.
                _causeRootService.Delete(id);
                return Json(id);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }

        }
        #endregion

    }
}
