/*
 * Exposes Web API actions to read, list, create, edit and delete materials, each handing the work
 * to a new MaterialService instance created for that call. Every action returns its result as
 * JSON. Any exception is logged at ERROR level through FWLog and turned into a 400 Bad Request.
 * Create and edit send an ExistingEntityByIdException message on to the client, and every other
 * exception yields a fixed generic message.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service;
using System;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class MaterialController : ApiController
    {
        [HttpGet]
        public IHttpActionResult get(Guid id)
        {
            try
            {

                // The lookup result is serialized as it is returned, with no not-found check here.
                Material material = new MaterialService().GetMaterialByID(id);

                return Json(material);

            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao recuperar material: " + ex.Message + " \n" + ex.StackTrace);
                return BadRequest("Exceção Inesperada");
            }

        }
        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var materials = new MaterialService().GetMaterials();
                return Json(materials);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao listar materiais: " + ex.Message + " \n" + ex.StackTrace);
                return BadRequest("Exceção Inesperada");
            }

        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Material material)
        {
            try
            {
                new MaterialService().Create(material);

                // Echoes back the same instance that was passed to Create, not a reloaded copy.
                return Json(material);
            }
            catch (ExistingEntityByIdException exc)
            {
                FWLog.DoLog(LogLevel.ERROR, exc.Message);
                return BadRequest(exc.Message);

            }
            catch (Exception ex)
            {
                // Only the message is logged here, unlike get, list and delete, which also log the
                // stack trace.
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Material material)
        {
            try
            {
                new MaterialService().Edit(material);

                return Json(material);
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
        /// With no verb attribute, Web API takes the HTTP verb from the method-name prefix, so this
        /// action answers DELETE requests and returns the id it was given.
        /// </summary>
        public IHttpActionResult delete(Guid id)
        {
            try
            {
                new MaterialService().Delete(id);

                return Json(id);
            }
            catch (ExistingEntityByIdException exc)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao excluir material: " + exc.Message + "\n" + exc.StackTrace);
                return BadRequest(exc.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao excluir material: " + ex.Message + "\n" + ex.StackTrace);
                return BadRequest("Exceção Inesperada");
            }
        }
    }
}
