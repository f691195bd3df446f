/*
 * Returns the event search window stored in the ASP.NET session under the SearchEvent type name.
 * When nothing usable is stored, it falls back to a seven-day window ending now.
 */
using Melrovio.DallaTra.AttributeAuthorizes;
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System;
using System.Web;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class FilterController : ApiController
    {
        [HttpGet, ActionName("GetFilter")]
        public IHttpActionResult GetFilter()
        {
            try
            {
                var search = GetLastOrDefaultSearchEvent();
                return Json(search);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao recuperar o filtro: {ex.Message}");
                return BadRequest("Exceção inesperada.");
            }
        }

        private SearchEvent GetDefaultSearchEvent()
        {
            // Example: called at 10:00 on day 8, this gives StartTime 10:00 on day 1 and EndTime
            // 10:00 on day 8, both in server local time.
            return new SearchEvent() { StartTime = DateTime.Now.AddDays(-7), EndTime = DateTime.Now, IsDefault = true};
        }

        private SearchEvent GetLastOrDefaultSearchEvent()
        {
            // The "as" cast yields null when the key is missing or holds another type, and the
            // check below treats both the same way.
            var search = HttpContext.Current.Session[typeof(SearchEvent).Name] as SearchEvent;
            // A stored default is replaced as well, so its dates are recomputed from the current
            // time instead of staying at the moment they were saved.
            if (search == null || search.IsDefault)
            {
                search = GetDefaultSearchEvent();
            }
            return search;
        }

        private void SetLastSearchEvent(SearchEvent search)
        {
            HttpContext.Current.Session[typeof(SearchEvent).Name] = search;
        }
    }
}
