/*
 * Exposes read-only Web API actions that fetch one system balance by id or list them all, each
 * through a new SystemBalanceService instance. Results are returned as JSON. Any exception is
 * logged at ERROR with its message and stack trace and answered with 400 Bad Request and a generic
 * message.
 */
using Melrovio.DallaTra.Service.Service;
using System;
using System.Web.Http;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class SystemBalanceController : ApiController
    {
        [HttpGet]
        public IHttpActionResult get(Guid id)
        {
            try
            {

                // There is no not-found check; the service result is serialized exactly as
                // returned.
                var systemBalance = new SystemBalanceService().GetSystemBalanceByID(id);

                return Json(systemBalance);

            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao recuperar sistema: " + ex.Message + " \n" + ex.StackTrace);
                return BadRequest("Exceção Inesperada");
            }

        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var systemBalances = new SystemBalanceService().GetSystemBalances();
                return Json(systemBalances);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, "Erro ao listar sistema: " + ex.Message + " \n" + ex.StackTrace);
                return BadRequest("Exceção Inesperada");
            }
        }
    }
}
