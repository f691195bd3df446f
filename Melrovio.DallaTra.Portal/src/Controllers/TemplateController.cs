/*
 * Exposes Web API actions that list event frame templates, either all of them or those for
 * insertion, and the templates tied to a base template named in configuration. Each call uses a
 * new TemplateService. The class-level EventFrameAuthorize attribute applies to every action.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Melrovio.DallaTra.AttributeAuthorizes;
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service;
using Melrovio.DallaTra.Log.core.log;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Portal.Controllers
{
    [EventFrameAuthorize]
    public class TemplateController : ApiController
    {
        [HttpGet]
        [ActionName("listInsert")]
        public IEnumerable<TemplateAF> listInsert()
        {
            // There is no try/catch here or in list, so any service exception goes on to the Web
            // API pipeline instead of being logged and turned into a 400.
            IEnumerable<TemplateAF> templatesAF = new TemplateService().GetEventFrameTemplatesForInsert();
            return templatesAF;
        }

        [HttpGet]
        [ActionName("list")]
        public IEnumerable<TemplateAF> list()
        {
            IEnumerable<TemplateAF> templatesAF = new TemplateService().GetEventFrameTemplates();
            return templatesAF;
        }

        [HttpGet]
        [ActionName("getByBaseTemplate")]
        public IHttpActionResult getByBaseTemplate()
        {
            try
            {
                // The base template name is read from the BaseTemplate app setting on each call.
                string baseTemplate = AFConfig.Config.GetAppSetting("BaseTemplate");
                List<string> templates = new TemplateService().GetByBaseTemplate(baseTemplate);
                return Json(templates);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
