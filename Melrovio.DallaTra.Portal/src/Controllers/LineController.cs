/*
 * Provides list, get, create, edit and delete actions for lines over ILineService, returning JSON
 * on success and a 400 on failure. Most failures are logged with a prefixed message and answered
 * with a fixed generic text. ExistingEntityByIdException from create or edit passes its own
 * message instead. The list action differs: it returns the exception message itself and does not
 * log it.
 */
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System;
using System.Linq;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class LineController : ApiController
    {

        private readonly ILineService _lineService;

        /// <summary>
        /// Requires a dependency resolver to supply the service, because there is no parameterless
        /// constructor.
        /// </summary>
        public LineController(ILineService lineService)
        {
            _lineService = lineService;
        }


        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                // ToList runs the query inside the try. If FindAll yields a lazy sequence, its
                // failures are caught here instead of during JSON serialization.
                var lines = _lineService.FindAll().ToList();
                return Json(lines);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

     
        /// <summary>
        /// Mapped to GET by its name prefix, as delete below is to DELETE. Neither has an
        /// ActionName, so the method name is the action name.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var line = _lineService.GetById(id);
                return Json(line);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao carregar a disciplina: " + ex.Message);
                return BadRequest("Exceção inesperada");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Line line)
        {
            try
            {
                // A duplicate reported by the service surfaces as ExistingEntityByIdException and
                // is handled by the first catch.
                _lineService.Create(line);
                return Json("Excluído com sucesso");
            }
            catch (Melrovio.DallaTra.CustomException.ExistingEntityByIdException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao inserir a disciplina: " + ex.Message);
                return BadRequest("Exceção inesperada");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Line line)
        {
            try
            {
                _lineService.Edit(line);
                // Echoes the posted line back as the response.
                return Json(line);
            }
            catch (Melrovio.DallaTra.CustomException.ExistingEntityByIdException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao editar a disciplina: " + ex.Message);
                return BadRequest("Exceção inesperada");
            }

        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _lineService.Delete(id);
                return Json(id);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao excluir a disciplina: " + ex.Message);
                return BadRequest("Exceção inesperada");
            }
        }
    }
}
