/*
 * Serves the Web API help pages. Index lists every API description from the API explorer. Api
 * finds one by its friendly ID and attaches the registered samples its formatters can use.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace Melrovio.DallaTra.Portal.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        public ActionResult Index()
        {
            return View(GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            var description = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(api => api.GetFriendlyId() == apiId);
            // An ID that matches no description gives a 404.
            if (description == null)
            {
                return HttpNotFound();
            }

            // A sample is kept only if a request or response formatter of this API lists its
            // media-type key; a sample stored under application/json is dropped when none does.
            ViewBag.Samples = GlobalConfiguration.Configuration.GetHelpPageSamples()
                .Where(sample => description.SupportedRequestBodyFormatters.Concat(description.SupportedResponseFormatters)
                    .Any(formatter => formatter.SupportedMediaTypes.Any(mediaType => mediaType.MediaType == sample.Key)))
                .ToList();
            return View(description);
        }
    }
}
