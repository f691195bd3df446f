/*
 * Serves asset-element queries and updates, passing request models to the injected element
 * service. Most results are wrapped in a Response envelope that carries a status and a message.
 * The lookup by request chooses between two service calls depending on whether a base template is
 * given. Every action catches Exception, so a failure always ends in a 400 instead of propagating.
 * Most catch blocks log the message and stack trace through FWLog before answering.
 */
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using static Melrovio.DallaTra.Enum.Enums;

namespace Melrovio.DallaTra.Portal.Controllers
{
   public class ElementsController : ApiController
   {
      /// <summary>
      /// Injected through the constructor and used by the actions that reach the service layer.
      /// </summary>
      private readonly IElementService _elementService;
      public ElementsController(IElementService elementService)
      {
         _elementService = elementService;
      }

      [ActionName("getByRequest"), HttpPost]
      public IHttpActionResult GetByRequest(RequestElements request)
      {
         try
         {
            List<ElementAF> listElement = null;

            // A BaseTemplate that is null, empty or only whitespace falls back to the plain
            // request query. For example, " " takes the else branch, while "T1" uses the
            // template-aware lookup. A null request throws here and ends in the generic 400.
            if (!string.IsNullOrWhiteSpace(request.BaseTemplate))
            {
               listElement = _elementService.GetElementAFsByRequestAndBaseTemplate(request);
            }
            else
            {
               listElement = _elementService.GetElementAFsByRequest(request);
            }
            // The envelope is built only after the chosen service call returns, so Status Ok is
            // sent only on success.
            var response = new Response<List<ElementAF>>()
            {
               Status = StatusResponse.Ok,
               Message = "Pesquisa realizada com sucesso!",
               Data = listElement
            };

            return Json(response);
         }
         catch (Exception ex)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao procurar elementos por categoria: " + ex.Message + "\n" + ex.StackTrace);
            return BadRequest("Exceção inesperada");
         }
      }

      [ActionName("getById"), HttpPost]
      public IHttpActionResult GetById(RequestElements requestElements)
      {
         try
         {
            // Guid.Parse throws ArgumentNullException for a null ID and FormatException for a
            // malformed one such as "abc". Both are caught below and returned as the generic 400
            // rather than a not-found result.
            var element = _elementService.GetElementAFByID(Guid.Parse(requestElements.ID));
            return Json(element);
         }
         catch (Exception ex)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao procurar elementos por categoria: " + ex.Message + "\n" + ex.StackTrace);
            return BadRequest("Exceção inesperada");
         }
      }
      [ActionName("getRootElement"), HttpGet]
      public IHttpActionResult GetRootElement()
      {
         try
         {
            var response = new Response<ElementAF>()
            {
               Message = "Elementos carregados com sucesso!",
               Status = StatusResponse.Ok
            };

            return Json(response);
         }
         catch (Exception ex)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao recuperar o elemento raiz: " + ex.Message + "\n" + ex.StackTrace);
            return BadRequest("Exceção inesperada");

         }
      }

      [ActionName("getChildrenElements"), HttpPost]
      public IHttpActionResult GetChildrenElements(RequestElements request)
      {
         try
         {
            var response = new Response<List<ElementAF>>()
            {
               Message = "Elementos carregados com sucesso!",
               Status = StatusResponse.Ok
            };

            // ToList runs the children query inside the try, so an enumeration failure is logged
            // and returned as a 400. If it throws, the envelope built above is discarded.
            response.Data = _elementService.GetElementChildren(request).ToList();

            return Json(response);
         }
         catch (Exception ex)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao recuperar o elemento raiz: " + ex.Message + "\n" + ex.StackTrace);
            return BadRequest("Exceção inesperada");

         }
      }
      [ActionName("listAnalysisByElement"), HttpPost]
      public IHttpActionResult listAnalysisByElement(ElementAF element)
      {
         try
         {
            return Json("");
         }
         catch (Exception ex)
         {
            FWLog.GetFullStackTrace(ex);
            return BadRequest(ex.Message);
         }
      }


      [ActionName("setMaintenanceEquipment"), HttpPost]
      public IHttpActionResult SetMaintenanceEquipment(ElementAF element)
      {
         try
         {
            var response = new Response<ElementAF>()
            {
               Message = "Equipamento atualizado com sucesso!",
               Status = StatusResponse.Ok
            };

            return Json(response);

         }
         catch (PortalException e)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao atualizar Equipamento(manutenção) : " + e.Message + " \n " + e.StackTrace);
            return BadRequest(e.Message);
         }
         catch (Exception e)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao atualizar Equipamento(manutenção): " + e.Message + "\n" + e.StackTrace);
            return BadRequest("Exceção Inesperada");
         }
      }

      [ActionName("getElementsLines"), HttpGet]
      public IHttpActionResult getElementsLines()
      {
         try
         {
            // Failures here are not logged; the raw exception message goes straight to the caller.
            var list = _elementService.GetElementsLines();
            return Json(list);
         }
         catch (Exception ex)
         {
            return BadRequest(ex.Message);
         }
      }

      [ActionName("updateElementsLines"), HttpPost]
      public IHttpActionResult UpdateElementsLines(List<ElementAF> listElementsNovo)
      {
         try
         {
            var response = new Response<ElementAF>()
            {
               Message = "Equipamento atualizado com sucesso!",
               Status = StatusResponse.Ok
            };

            // The envelope is prepared before the update but returned only if UpdateElementLines
            // completes without throwing.
            _elementService.UpdateElementLines(listElementsNovo);

            return Json(response);

         }
         catch (PortalException e)
         {
            // PortalException messages reach the caller unchanged, while any other exception is
            // replaced by a generic message. This clause must stay ahead of the general one,
            // because C# rejects a catch for a derived type placed after catch (Exception).
            FWLog.DoLog(LogLevel.ERROR, "Erro ao atualizar Equipamento(manutenção) : " + e.Message + " \n " + e.StackTrace);
            return BadRequest(e.Message);
         }
         catch (Exception e)
         {
            FWLog.DoLog(LogLevel.ERROR, "Erro ao atualizar Equipamento(manutenção): " + e.Message + "\n" + e.StackTrace);
            return BadRequest("Exceção Inesperada");
         }
      }
   }
}
