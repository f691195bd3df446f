/*
 * Exposes create, read, update and delete endpoints for disciplines over Web API. Each action
 * delegates to the injected discipline service and returns the result, or the posted input, as
 * JSON. Every action wraps its service call in try/catch so that failures become 400 responses.
 * The create and edit actions pass the ExistingEntityByIdException message through to the caller.
 * Other failures in get, create, edit and delete are logged and replaced by a generic message,
 * while list returns the raw message without logging.
 */
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Linq;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
   public class DisciplineController : ApiController
   {
      /// <summary>
      /// Set once by the constructor and shared by all actions; the controller holds no other
      /// state.
      /// </summary>
      private readonly IDisciplineService _disciplineService;
      public DisciplineController(IDisciplineService disciplineService)
      {
         _disciplineService = disciplineService;
      }
      [ActionName("list"),HttpGet]
      public IHttpActionResult list()
      {
         try
         {

            // ToList forces enumeration inside the try, so any failure while reading is caught
            // here and returned as a 400 with the raw exception message, without logging.
            var disciplines = _disciplineService.FindAll().ToList();
            return Json(disciplines);

         }
         catch (Exception ex)
         {
            return BadRequest(ex.Message);
         }

      }
      /// <summary>
      /// Has no verb or ActionName attribute, so it is reached through Web API's name-based
      /// conventions. Unlike list, it logs the error and hides the exception text from the caller.
      /// </summary>
      public IHttpActionResult get(Guid id)
      {
         try
         {
            var discipline = _disciplineService.GetById(id);
            return Json(discipline);
         }
         catch (Exception ex)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, "Erro ao carregar a disciplina: " + ex.Message);
            return BadRequest("Exceção inesperada");
         }
      }

      [ActionName("create"), HttpPost]
      public IHttpActionResult create(Discipline discipline)
      {
         try
         {
            _disciplineService.Create(discipline);
            return Json("Excluído com sucesso");
         }
         catch (CustomException.ExistingEntityByIdException e)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, e.Message);
            return BadRequest(e.Message);
         }
         catch (Exception ex)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, "Erro ao inserir a disciplina: " + ex.Message);
            return BadRequest("Exceção inesperada");
         }
      }

      [ActionName("edit"), HttpPost]
      public IHttpActionResult edit(Discipline discipline)
      {
         try
         {
            _disciplineService.Edit(discipline);
            return Json(discipline);
         }
         catch (CustomException.ExistingEntityByIdException e)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, e.Message);
            return BadRequest(e.Message);
         }
         catch (Exception ex)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, "Erro ao editar a disciplina: " + ex.Message);
            return BadRequest("Exceção inesperada");
         }
      }
      public IHttpActionResult delete(Guid id)
      {
         try
         {
            _disciplineService.Delete(id);
            return Json(id);
         }
         catch (Exception ex)
         {
            Log.core.log.FWLog.DoLog(Log.core.log.LogLevel.ERROR, "Erro ao excluir a disciplina: " + ex.Message);
            return BadRequest("Exceção inesperada");
         }
      }

   }
}
