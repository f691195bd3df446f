/*
 * Reads element templates from the AF database and wraps them as TemplateAF. Both listing methods
 * keep only templates whose instance type is AFEventFrame and that belong to a category named in
 * app settings. The general list also requires the template name to equal the "NameTemplate"
 * setting. Listed templates have their attributes re-sorted by name. The remaining methods look
 * templates up by name or ID, or list the names of templates derived from a base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Configuration;
using OSIsoft.AF.Asset;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Util;
using OSIsoft.AF;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public class TemplateService : BaseService, ITemplateService
    {
        public IEnumerable<TemplateAF> GetEventFrameTemplates()
        {
            var database = GetDatabaseAF();

            var nameCategory = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");
            // The category is looked up by the name held in the "CategoryTemplateAvailable"
            // setting.
            var category = database.ElementCategories[nameCategory];

            var templates = database.ElementTemplates;

            List<TemplateAF> listTemplates = new List<TemplateAF>();

            string nameTemplate = AFConfig.Config.GetAppSetting("NameTemplate");
            foreach (AFElementTemplate itemTemplate in templates)
            {
                // All three conditions must hold: the template creates event frames, belongs to
                // the configured category and has the configured name.
                if (itemTemplate.InstanceType.Name == "AFEventFrame" && itemTemplate.Categories.Contains(category) && itemTemplate.Name == nameTemplate)
                {

                    var template = new TemplateAF(itemTemplate);

                    // Attributes are reordered by name on the wrapper only, leaving the AF
                    // template itself untouched.
                    template.TemplateAttributes = template.TemplateAttributes.OrderBy(x => x.Name).ToList();

                    listTemplates.Add(template);
                }
            }

            return listTemplates;
        }

        public TemplateAF GetTemplateByName(string name)
        {
            var database = this.GetDatabaseAF();
            var templateAF = database.ElementTemplates[name];
            // The method returns null when the name lookup yields null, rather than throwing.
            if (templateAF != null)
            {
                return new TemplateAF(templateAF);
            }
            return null;
        }
        

        /// <summary>
        /// Works like GetEventFrameTemplates but uses the "CategoryTemplateAvailableInsert"
        /// category and applies no name filter.
        /// </summary>
        public IEnumerable<TemplateAF> GetEventFrameTemplatesForInsert()
        {
            var database = GetDatabaseAF();

            var nameCategory = AFConfig.Config.GetAppSetting("CategoryTemplateAvailableInsert");
            var category = database.ElementCategories[nameCategory];

            var templates = database.ElementTemplates;

            List<TemplateAF> listTemplates = new List<TemplateAF>();

            foreach (AFElementTemplate itemTemplate in templates)
            {
                if (itemTemplate.InstanceType.Name == "AFEventFrame" && itemTemplate.Categories.Contains(category))
                {

                    var template = new TemplateAF(itemTemplate);

                    template.TemplateAttributes = template.TemplateAttributes.OrderBy(x => x.Name).ToList();

                    listTemplates.Add(template);
                }
            }

            return listTemplates;
        }

        public TemplateAF GetEventFrameTemplatesById(Guid idTemplate)
        {
            var database = GetDatabaseAF();

            // Scans all element templates for a matching ID.
            var template = database.ElementTemplates.Where(x => x.ID == idTemplate).FirstOrDefault();

            return new TemplateAF(template);
        }

        /// <summary>
        /// Returns a list with the Template Names derived of the Base Template
        /// </summary>
        public List<String> GetByBaseTemplate(String baseTemplateName)
        {
            // Only templates derived directly from the base are returned (the search is not
            // recursive), up to 9999 names in ascending name order. A base that is not found
            // raises ItemNotFoundException.
            var database = GetDatabaseAF();
            AFElementTemplate baseTemplate = database.ElementTemplates[baseTemplateName] ?? throw new ItemNotFoundException(MessageException.NotFound(baseTemplateName, "template", "database", database));

            //FindDerivedTemplates(recursive, sortField, sortOrder, maxCount)
            return baseTemplate.FindDerivedTemplates(false, AFSortField.Name, AFSortOrder.Ascending, 9999).Select(x => x.Name).ToList();
        }

    }
}
