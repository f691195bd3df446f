/*
 * Converts an AF element into the portal's ElementAF model as an extension method, and returns
 * null when the element is null. It copies identity, path and hierarchy flags, can map every
 * attribute through AttributeMapper, and marks the element as equipment by checking its template
 * name and its base template name against two app settings. A base-template match also rewrites
 * the display name.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public static class ElementAFMapper
    {
        /// <summary>
        /// Responsible for mapping the element and returning a ElementAF.
        /// </summary>
        /// <param name="afElement"></param>
        /// <param name="loadAttributes"></param>
        /// <returns></returns>
        public static ElementAF AFElementToElementAF(this AFElement afElement, bool loadAttributes = true)
        {
            if (afElement != null)
            {
                var appSettingElementEquipament = AFConfig.Config.GetAppSetting("CategoryElementEquipment");
                var appSettingElementBaseEquipament = AFConfig.Config.GetAppSetting("BaseTemplate");

                var element = new ElementAF
                {
                    ID = afElement.ID,
                    Name = afElement.Name,
                    CategoriesString = afElement.CategoriesString,
                    Path = afElement.GetPath(),
                    ElementReference = afElement,
                    Score = 0,
                    HasChildren = afElement.HasChildren,
                    IsRoot = afElement.IsRoot,
                    SDCD = false,
                    Template = afElement.Template?.Name,
                };

                if (loadAttributes)
                {
                    // Each attribute's current value is read through GetValue. When loadAttributes
                    // is false, Attributes keeps ElementAF's default.
                    element.Attributes = afElement.Attributes.Cast<AFAttribute>().Select(x => AttributeMapper.AFAttributeToAttributeAF(x)).ToList();
                }

                // Weight is not set in the initializer, so it holds ElementAF's default here. Any
                // value of zero or below becomes 1.
                element.Weight = element.Weight <= 0 ? 1 : element.Weight;

                // A substring match on the template name. An element with no template is not
                // equipment.
                element.IsEquipment = afElement.Template != null && afElement.Template.Name.Contains(appSettingElementEquipament);

                // A base-template match forces IsEquipment to true even when the check above gave
                // false.
                if (afElement.Template?.BaseTemplate != null && afElement.Template.BaseTemplate.Name.Contains(appSettingElementBaseEquipament))
                {
                    element.IsEquipment = true;
                    // For example, Name "P-101" with Description "P-101 Feed Pump" keeps the
                    // description as is. Description "Feed Pump" gives "P-101 Feed Pump".
                    if (!String.IsNullOrWhiteSpace(afElement.Description) && afElement.Description.Contains(afElement.Name))
                    {
                        element.Name = afElement.Description;
                    }
                    else
                    {
                        // A null or blank description still appends a space, so "P-101" becomes
                        // "P-101 ".
                        element.Name = afElement.Name + " " + afElement.Description;
                    }
                }

                return element;
            }
            return null;
        }
    }
}
