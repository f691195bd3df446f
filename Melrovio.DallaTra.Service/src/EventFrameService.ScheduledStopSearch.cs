/*
 * Builds the AF search tokens for a scheduled-stop event frame query. The tokens select frames
 * that overlap the search's start–end window, have the configured delete attribute equal to false,
 * and match the configured template when one is set. They also require the "Linha" attribute to
 * contain the cleaned value. When the search has no "Linha" attribute, a token meant to match no
 * frames is added instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util.Extensions;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {

        //ScheduledStop
        private IList<AFSearchTokenBase> GetListAFSearchTokenScheduledStop(SearchEvent search, string valor)
        {
            var result = new List<AFSearchTokenBase>();

            var startTime = new AFTime(search.StartTime);
            var endTime = new AFTime(search.EndTime);

            var attributeDelete = Config.GetAppSetting("AttributeDelete");

            var templateName = Config.GetAppSetting("NameTemplate");
            // The caller's template name is overwritten with the configured one, so the template
            // filter below depends only on configuration.
            search.TemplateName = templateName;

            // The overlapped search is built only for its time-window tokens; the other filters
            // are appended to them.
            result.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped", AFSearchMode.Overlapped, startTime, endTime, null)
                                       .TokenCollection
                                       .ToList());
            result.Add(
                new AFSearchToken(AFSearchFilter.Attribute, AFSearchOperator.Equal, bool.FalseString, $"|{attributeDelete}")
            );
            if (!String.IsNullOrEmpty(search.TemplateName))
            {
                result.Add(
                    new AFSearchFilterToken(AFSearchFilter.Template, search.TemplateName)
                );
            }
            if (search.AttributeList.Where(a => a.Name.Equals("Linha")).Count() == 0)
            {
                //busca nenhum eventframe
                result.Add(
                    new AFSearchToken(AFSearchFilter.Attribute, "Error")
                );
                return result;
            }
            else
            {
                if (search.AttributeList?.Count >= 1)
                {
                    // Brackets and double quotes are stripped before the case-sensitive contains
                    // match, so ["L1"] becomes L1.
                    result.Add(
                        new AFSearchValueToken("Linha", valor.Replace("[", "").Replace("]", "").Replace("\"", "").Trim(), AFSearchOperator.ContainsCaseSensitive, AFSearchValueType.String, null)
                    );
                }
            }
            return result;
        }

    }
}
