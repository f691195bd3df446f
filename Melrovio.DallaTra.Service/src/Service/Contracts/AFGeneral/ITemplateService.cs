/*
 * Contract for reading AF templates as TemplateAF models: all event frame templates, those meant
 * for insert, one by name or by Guid, and a list of strings for a base template name.
 */
using System;
using System.Collections.Generic;
using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface ITemplateService
    {
        IEnumerable<TemplateAF> GetEventFrameTemplates();

        TemplateAF GetTemplateByName(string name);


        IEnumerable<TemplateAF> GetEventFrameTemplatesForInsert();

        TemplateAF GetEventFrameTemplatesById(Guid idTemplate);
        List<string> GetByBaseTemplate(string baseTemplateName);
    }
}
