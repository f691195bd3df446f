/*
 * Converts PI AF event frames into portal EventFrameAF records at three levels of detail, and
 * looks event frames up by ID. Each conversion reads attribute and category names from app
 * settings and resolves the "available" category from the AF database. It keeps only event frames
 * whose template carries that category, copies their identity and time fields, and fills a set of
 * attributes that differs by method. The two by-ID lookups run an AF event frame search and pass
 * the hits through the full conversion with every attribute loaded.
 */
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;
using Enums = Melrovio.DallaTra.Enum.Enums;
using Melrovio.DallaTra.Log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util.Extensions;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        /// <summary>
        /// Builds a full record for each available event frame, newest first. With attributes true
        /// it copies every AF attribute and lets the attribute service configure them. With
        /// attributes false it adds only four attributes, chosen by their configured names: line
        /// template, loss, sequential ID and type detail.
        /// </summary>
        public List<EventFrameAF> GetEventFramesAFFromAFEventFrames(List<AFEventFrame> eventFrames, bool attributes, SearchEvent search = null)
        {
            var strTemplateAvailable = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");
            // The category is resolved once per call and then tested against each template's
            // categories inside the loop.
            var categoryAvailable = GetDatabaseAF().ElementCategories[strTemplateAvailable];

            var listEventFramesAF = new List<EventFrameAF>();
            var strReference = AFConfig.Config.GetAppSetting("CategoryElementsReference");
            // OrderByDescending plus ToList builds a new list, so the caller's list keeps its own
            // order.
            eventFrames = eventFrames.OrderByDescending(f => f.StartTime).ToList();
            // Only the sequential-ID name comes from configuration; the fail-mode attribute name
            // is fixed in code.
            var attrNames = new
            {
                attrSequentilId = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame"),
                attrFailMode = "Modo de Falha"
            };
            var strTemplate = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            var strAttloss = AFConfig.Config.GetAppSetting("AttributeNameLoss");
            var strTypeDetail = AFConfig.Config.GetAppSetting("AttributeTypeDetail");
      
            for (int i = 0; i < eventFrames.Count(); i++)
            {
                var item = eventFrames[i];

                // Only events whose template carries the configured "available" category become
                // portal records. Others, and events without a template, are dropped without
                // notice, so the result can be shorter than the input.
                if (item.Template?.Categories.Contains(categoryAvailable) == true)
                {
                    var eventFrame = new EventFrameAF
                    {
                        ID = item.ID,
                        Name = item.Name,
                        StartTime = item.StartTime.LocalTime,
                        Description = item.Description,
                        CategoriesString = item.CategoriesString,
                        Type = item.Type,
                        Template = item.Template != null ? new TemplateAF
                        {
                            ID = item.Template.ID,
                            Name = item.Template.Name,
                            CategoriesString = item.Template.CategoriesString
                        } : null,
                        Attributes = new List<AttributeAF>()
                    };

                    // An end of DateTime.MaxValue is treated like a missing end, so EndTime is
                    // left unassigned for such frames.
                    if (item.EndTime != null && !item.EndTime.IsEmpty && !item.EndTime.Equals(new AFTime(DateTime.MaxValue)))
                        eventFrame.EndTime = item.EndTime.LocalTime;

                    if (attributes)
                    {                        
                        foreach (var att in item.Attributes)
                            eventFrame.Attributes.Add(new AttributeAF(att));

                        // Maintenance is decided on the raw copied attributes before
                        // ConfigureAttributes replaces the list. The value must match "Manutenção"
                        // exactly as a string.
                        var mode = eventFrame.Attributes.FirstOrDefault(a => a.Name == attrNames.attrFailMode);
                        if (mode?.Value?.ToString() == "Manutenção")
                            eventFrame.Maintenance = true;
                        eventFrame.Attributes = _attributeService.ConfigureAttributes(eventFrame.Attributes);
                        eventFrame.GetAttributeValues(item);
                    }
                    else
                    {
                        // GetAttributeEventFrame results are wrapped in AttributeAF here, whereas
                        // the lazy method adds GetAttributeAFEventFrame results directly.
                        eventFrame.Attributes.Add(new AttributeAF(_attributeService.GetAttributeEventFrame(item, strTemplate)));
                        eventFrame.Attributes.Add(new AttributeAF(_attributeService.GetAttributeEventFrame(item, strAttloss)));
                        eventFrame.Attributes.Add(new AttributeAF(_attributeService.GetAttributeEventFrame(item, attrNames.attrSequentilId)));
                        eventFrame.Attributes.Add(new AttributeAF(_attributeService.GetAttributeEventFrame(item, strTypeDetail)));
                    }
                    // Runs for both branches, so values are filled before the status is read from
                    // the same AF event frame.
                    eventFrame.GetAttributeValues(item);
                    eventFrame.GetStatusEvent(item);
                    // Rewrites the sequential ID with dots for commas, e.g. "12,5" becomes "12.5".
                    // The left-hand FirstOrDefault has no null check, so an event frame without an
                    // attribute of that name throws NullReferenceException.
                    eventFrame.Attributes.FirstOrDefault(a => a.Name == attrNames.attrSequentilId).Value = eventFrame?.Attributes?.FirstOrDefault(a => a.Name == attrNames.attrSequentilId)?.Value?.ToString().Replace(",", ".");

                    listEventFramesAF.Add(eventFrame);
                }            
                
            }
            return listEventFramesAF;
        }

        /// <summary>
        /// Lighter conversion for search results. It carries no Template, does not call the
        /// attribute service, and reads each attribute's value directly from AF.
        /// </summary>
        public List<EventFrameAF> GetEventFramesAFFromAFEventFramesForSearch(List<AFEventFrame> eventFrames)
        {
            var strTemplateAvailable = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");
            var categoryAvailable = GetDatabaseAF().ElementCategories[strTemplateAvailable];

            var listEventFramesAF = new List<EventFrameAF>();
            var strReference = AFConfig.Config.GetAppSetting("CategoryElementsReference");
            eventFrames = eventFrames.OrderByDescending(f => f.StartTime).ToList();

            var attrNames = new
            {
                attrSequentilId = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")
            };

            for (int i = 0; i < eventFrames.Count(); i++)
            {
                var item = eventFrames[i];

                if (item.Template?.Categories.Contains(categoryAvailable) == true)
                {
                    var eventFrame = new EventFrameAF
                    {
                        ID = item.ID,
                        Name = item.Name,
                        StartTime = item.StartTime.LocalTime,
                        Description = item.Description,
                        CategoriesString = item.CategoriesString,
                        Type = item.Type,
                        Attributes = new List<AttributeAF>()
                    };

                    if (item.EndTime != null && !item.EndTime.IsEmpty && !item.EndTime.Equals(new AFTime(DateTime.MaxValue)))
                        eventFrame.EndTime = item.EndTime.LocalTime;

                    // "Status Evento" is kept out of Attributes and becomes StatusEvent instead;
                    // every other attribute is copied with its value string in both Value and
                    // ValueReference.
                    foreach (var attr in item.Attributes)
                        if (attr.Name != "Status Evento")
                        {
                            var strvalue = attr.GetValue().ToString();
                            eventFrame.Attributes.Add(new AttributeAF { Name = attr.Name, Value = strvalue.Coalesce(""), CategoriesString = attr.CategoriesString, ValueReference = strvalue.Coalesce(""), ID = attr.ID });
                        }
                        else
                        {
                            var strStatus = attr.GetValue().ToString();
                            // The status text must be a plain integer after Coalesce; text such as
                            // "2.0" makes int.Parse throw FormatException.
                            eventFrame.StatusEvent = (Enums.EnumStatusEvent)int.Parse(strStatus.Coalesce("0"));
                        }

                    // Same comma-to-dot rewrite and the same requirement that the sequential-ID
                    // attribute exists.
                    eventFrame.Attributes.FirstOrDefault(a => a.Name == attrNames.attrSequentilId).Value = eventFrame?.Attributes?.FirstOrDefault(a => a.Name == attrNames.attrSequentilId)?.Value?.ToString().Replace(",", ".");

                    listEventFramesAF.Add(eventFrame);
                }

            }
            return listEventFramesAF;
        }

        /// <summary>
        /// Paged conversion. When search is given, the list is sorted by the requested field and
        /// order and then cut to one page. Without search, every event frame is converted in input
        /// order.
        /// </summary>
        public List<EventFrameAF> GetEventFramesAFFromAFEventFramesLazy(List<AFEventFrame> eventFrames, SearchEvent search = null)
        {
            var strTemplateAvailable = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");
            var categoryAvailable = GetDatabaseAF().ElementCategories[strTemplateAvailable];

            var listEventFramesAF = new List<EventFrameAF>();
            var strReference = AFConfig.Config.GetAppSetting("CategoryElementsReference");

            int start = 0;
            int end = 0;

            var attrNames = new
            {
                attrSequentilId = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")
            };
            var strTemplate = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            var strAttloss = AFConfig.Config.GetAppSetting("AttributeNameLoss");
            var strTypeDetail = AFConfig.Config.GetAppSetting("AttributeTypeDetail");
            var strLine = AFConfig.Config.GetAppSetting("AttributeNameLine");
            var strLostT = AFConfig.Config.GetAppSetting("AttributeNameLossT");
            var strLostM3 = AFConfig.Config.GetAppSetting("AttributeNameLossM3");
            var strLostTForecast = AFConfig.Config.GetAppSetting("AttributeNameLossForecastT");
            var strLostM3Forecast =AFConfig.Config.GetAppSetting("AttributeNameLossForecastM3");
            if (search != null)
                eventFrames = OrderBySort(eventFrames, search.SortField, search.SortOrder);

            if (search != null)
            {
                // With fewer frames than one page, the whole list is returned from index 0 and
                // SearchIndex is ignored. For example, 15 frames with Rows 20 gives start 0 and
                // end 15.
                if (eventFrames.Count < search.Rows)
                {
                    end = eventFrames.Count;
                }
                else
                {
                    // Example: Rows 20, SearchIndex 40 and 55 frames give start 40 and end 60. End
                    // is clipped to 55, so indices 40 to 54 are read. A SearchIndex at or past the
                    // count leaves start at or above end, and the page is empty.
                    var rows = search.Rows;
                    start = search.SearchIndex;
                    end = rows + start;

                    if (end >= eventFrames.Count)
                        end = eventFrames.Count;
                }
            }
            else
            {
                end = eventFrames.Count;
            }

            for (int i = start; i < end; i++)
            {

                var item = eventFrames[i];

                // The category filter runs after paging, so a page can hold fewer than Rows
                // records.
                if (item.Template?.Categories.Contains(categoryAvailable) == true)
                {
                    var eventFrame = new EventFrameAF
                    {
                        ID = item.ID,
                        Name = item.Name,
                        StartTime = item.StartTime.LocalTime,
                        Description = item.Description,
                        CategoriesString = item.CategoriesString,
                        Type = item.Type,
                        Attributes = new List<AttributeAF>()
                    };

                    if (item.EndTime != null && !item.EndTime.IsEmpty && !item.EndTime.Equals(new AFTime(DateTime.MaxValue)))
                        eventFrame.EndTime = item.EndTime.LocalTime;

                    // Only seven named attributes are fetched: line, loss in t and m3, forecast
                    // loss in t and m3, sequential ID and type detail. Unlike the full conversion,
                    // GetAttributeValues is not called.
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strLine));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strLostT));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strLostM3));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strLostTForecast));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strLostM3Forecast));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, attrNames.attrSequentilId));
                    eventFrame.Attributes.Add(_attributeService.GetAttributeAFEventFrame(item, strTypeDetail));

                    eventFrame.GetStatusEvent(item);

                    eventFrame.Attributes.FirstOrDefault(a => a.Name == attrNames.attrSequentilId).Value = eventFrame?.Attributes?.FirstOrDefault(a => a.Name == attrNames.attrSequentilId)?.Value?.ToString().Replace(",", ".");

                   listEventFramesAF.Add(eventFrame);
                }
            }
            return listEventFramesAF;
        }

        public EventFrameAF GetEventFrameAFByID(Guid id)
        {
            // Filters on the event frame ID with Equal, passing the Guid as its string form.
            IList<AFSearchToken> tokens = new List<AFSearchToken>
            {
                new AFSearchToken(AFSearchFilter.EventFrameID, AFSearchOperator.Equal, id.ToString(), null),
            };
            var efSearch = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames by Ids", tokens);

            // With ThrowOnError set, search failures surface as exceptions to the caller.
            efSearch.ThrowOnError = true;
            // Reads from index 0 without full load, using the default page size.
            var frames = efSearch.FindEventFrames(0, false, 0);

            // Uses the full conversion with all attributes. Null comes back when no frame matches
            // or when its template lacks the available category.
            return GetEventFramesAFFromAFEventFrames(frames.ToList(), true).FirstOrDefault();           
        }

        public List<EventFrameAF> GetEventFrameAFsByID(List<Guid> listIds)
        {
            string[] stringIds = listIds.Select(x => x.ToString()).ToArray();
            // IsIn matches any of the given IDs in a single search.
            IList<AFSearchToken> tokens = new List<AFSearchToken>
            {
                new AFSearchToken(AFSearchFilter.EventFrameID, AFSearchOperator.IsIn, stringIds, null),
            };
            var efSearch = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames by Ids", tokens);

            efSearch.ThrowOnError = true;
            var frames = efSearch.FindEventFrames(0, false, 0);

            // The list is ordered newest first by StartTime, which here is local time. Frames
            // whose template lacks the available category are left out, so the result can be
            // shorter than listIds.
            return GetEventFramesAFFromAFEventFrames(frames.ToList(), true).OrderByDescending(x => x.StartTime).ToList();
        }
    }
}
