/*
 * Provides get, list, create, edit and delete Web API actions for responsible-maintenance records.
 * Each action calls the injected service and returns its result or the input object as JSON. Every
 * action catches all exceptions, logs them at FATAL level with the exception object, and answers
 * 400. Only an ExistingEntityByIdException from create or edit shows its own message to the
 * caller; all other errors share one generic text.
 */
using System;
using System.Web.Http;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class ResponsibleMaintenanceController : ApiController
    {
        /// <summary>
        /// Set once by the constructor and the controller's only collaborator; every action makes
        /// exactly one call on it.
        /// </summary>
        private readonly IResponsibleMaintenanceService _responsibleMaintenanceService;

        public ResponsibleMaintenanceController(IResponsibleMaintenanceService responsibleMaintenanceService)
        {
            _responsibleMaintenanceService = responsibleMaintenanceService;
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                var responsibleMaintenance = _responsibleMaintenanceService.GetById(id);
                return Json(responsibleMaintenance);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var responsibleMaintenances = _responsibleMaintenanceService.FindAll();
                // The service's collection is serialized directly, with no paging or filtering
                // applied here.
                return Json(responsibleMaintenances);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(ResponsibleMaintenance responsibleMaintenance)
        {
            try
            {
                _responsibleMaintenanceService.Create(responsibleMaintenance);
                return Json(responsibleMaintenance);
            }
            catch (ExistingEntityByIdException e)
            {
                // The message shown to the caller comes from the exception itself, unlike the
                // generic text used in the handler below.
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(ResponsibleMaintenance responsibleMaintenance)
        {
            try
            {
                // Edit reports conflicts through the same ExistingEntityByIdException as create,
                // so both actions share one error path.
                _responsibleMaintenanceService.Edit(responsibleMaintenance);
                return Json(responsibleMaintenance);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _responsibleMaintenanceService.Delete(id);
                // Answers with the requested id as long as Delete did not throw, whether or not
                // the service found anything to delete.
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
