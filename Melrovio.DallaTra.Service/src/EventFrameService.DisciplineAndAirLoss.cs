/*
 * Converts PI AF event frames into EventFrameAF transfer objects that carry a fixed set of
 * configured attributes, optionally sorted and paged by a SearchEvent, and runs two in-memory
 * event-frame searches: one per discipline attribute and one per air-loss line value. Both
 * searches reject a start time later than the end time, open an AFProbe scope, build one token
 * list per criterion through a private helper, and append every non-null hit to one list, so a
 * frame matching several criteria appears more than once. GetEventsAirLossByRequest feeds the
 * air-loss hits into GetEventFramesAFFromAFEventFramesForSearch and orders the result by start
 * time, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrovio.DallaTra.Configuration.AFConfig;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Search;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.CustomException;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        /// <summary>
        /// Every attribute and category name is read from app settings on each call; a frame is
        /// converted only if its template carries the configured category.
        /// </summary>
        public List<EventFrameAF> GetEventFramesAFFromAFEventFrames(List<AFEventFrame> eventFrames, SearchEvent search = null)
        {
            var categoryChamado = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");
            var categoria = GetDatabaseAF().ElementCategories[categoryChamado];
            var listEventFrameAF = new List<EventFrameAF>();
            var typeReferenceListEvent = AFConfig.Config.GetAppSetting("CategoryElementsReference");
            // start and max bound a half-open index range [start, max) over the sorted list; with
            // no search both stay at the full list.
            var start = 0;
            var max = 0;
            var attrSequentilId = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");
            var templateElementLine = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            var attributeNameLoss = AFConfig.Config.GetAppSetting("AttributeNameLoss");
            var attributeTypeDetail = AFConfig.Config.GetAppSetting("AttributeTypeDetail");
            var attributeNameLine = AFConfig.Config.GetAppSetting("AttributeNameLine");
            var attributeNameLossT = AFConfig.Config.GetAppSetting("AttributeNameLossT");
            var attributeToAddEvento = AFConfig.Config.GetAppSetting("AttributeNameEvento");
            var attributeToAddEventTime = AFConfig.Config.GetAppSetting("AttributeEndTime");
            var attributeTemplateArea = AFConfig.Config.GetAppSetting("TemplateAreaAF");
            var attributeObservacoes = AFConfig.Config.GetAppSetting("AttrtibuteObservacoes");
            var attributeNameDisciplina = AFConfig.Config.GetAppSetting("AttributeNameDisciplina");
            var attributeTag = AFConfig.Config.GetAppSetting("AttributeNameTag");
            if (search != null)
                eventFrames = OrderBySort(eventFrames, search.SortField, search.SortOrder);

            if (search != null)
            {
                // When the list is shorter than one page, SearchIndex is ignored and the page
                // starts at 0, e.g. 15 frames with Rows 20 yields indexes 0..14.
                if (eventFrames.Count < search.Rows)
                {
                    max = eventFrames.Count;
                }
                else
                {
                    var rows = search.Rows;
                    start = search.SearchIndex;
                    // Example: 50 frames, Rows 20, SearchIndex 40 gives max 60, clamped to 50, so
                    // indexes 40..49 are used. Paging counts frames before the category filter, so
                    // a page can hold fewer than Rows items.
                    max = rows + start;

                    if (max >= eventFrames.Count)
                    {
                        max = eventFrames.Count;
                    }
                }
            }
            else
            {
                max = eventFrames.Count;
            }

            for (; start < max; start++)
            {
                var eventFrame = eventFrames[start];
                // Comparing with != true skips both frames without a template and frames whose
                // template lacks the category.
                if (eventFrame.Template?.Categories.Contains(categoria) != true) continue;
                EventFrameAF eventFrameTransfer = new EventFrameAF
                {
                    ID   = eventFrame.ID,
                    Name = eventFrame.Name,
                    StartTime =  eventFrame.StartTime.LocalTime,
                    Description = eventFrame.Description,
                    CategoriesString = eventFrame.CategoriesString,
                    Type = eventFrame.Type,
                    Attributes  = new List<AttributeAF>()
                };
                // An empty end time or one equal to DateTime.MaxValue is treated as open-ended,
                // and EndTime stays unset.
                if (!eventFrame.EndTime.IsEmpty)
                {
                    if (!eventFrame.EndTime.Equals(new AFTime(DateTime.MaxValue)))
                    {
                        eventFrameTransfer.EndTime = eventFrame.EndTime.LocalTime;
                    }
                }

                // Attributes are added in this fixed order, each fetched by name through
                // _attributeService.
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeNameLine));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeNameLossT));
                eventFrameTransfer.Attributes.Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attrSequentilId));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeTypeDetail));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeToAddEvento));
                eventFrameTransfer.Attributes.Add(_attributeService
                    .GetAttributeAFEventFrame(eventFrame, attributeToAddEventTime));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeTemplateArea));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeObservacoes));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeNameDisciplina));
                eventFrameTransfer.Attributes
                    .Add(_attributeService.GetAttributeAFEventFrame(eventFrame, attributeTag));
                
                eventFrameTransfer.GetStatusEvent(eventFrame);
                
                // The left-hand lookup has no null check, so the list must hold an attribute named
                // exactly attrSequentilId. Its value is turned into a string with commas replaced
                // by dots, e.g. "12,5" becomes "12.5".
                eventFrameTransfer.Attributes
                        .FirstOrDefault(x => x.Name.Equals(attrSequentilId)).Value = eventFrameTransfer?.Attributes?
                        .FirstOrDefault(x => x.Name.Equals(attrSequentilId))?.Value?
                        .ToString()?.Replace(",", ".");

                listEventFrameAF.Add(eventFrameTransfer);
            }

            return listEventFrameAF;
        }

        /// <summary>
        /// Runs one AF search per entry in AttributeList, so AttributeList must not be null; an
        /// empty list returns no frames.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsDisciplineOnMemory(SearchEvent search)
        {
            List<AFEventFrame> list = new List<AFEventFrame>();

            if (search.StartTime > search.EndTime)
            {
                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            // The probe is disposed when the using block ends, so it covers all the searches
            // below.
            using (new AFProbe("GetEventsByRequest", GetPISystem()))
            {
                foreach (var item in search.AttributeList)
                {
                    // ThrowOnError makes search failures surface as exceptions instead of partial
                    // results; cache timeout and interval are both set to zero.
                    var eventFramesSearch = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames Events by Request",
                        GetListAFSearchTokenDiscipline(search, item))
                    {
                        ThrowOnError = true,
                        CacheTimeout = TimeSpan.FromMinutes(0),
                        CacheInterval = TimeSpan.FromMinutes(0)
                    };
                    
                    foreach (var eventFrame in eventFramesSearch.FindObjects().ToList())
                    {
                        if (eventFrame != null)
                        {
                            list.Add(eventFrame);
                        }
                    }

                }
            }
            return list;
        }

        /// <summary>
        /// Builds the filter for one discipline search: frames overlapping the time window, the
        /// delete attribute equal to "False", an optional template, and a Like match on the given
        /// attribute's value.
        /// </summary>
        private IList<AFSearchToken> GetListAFSearchTokenDiscipline(SearchEvent search, AttributeAF attributeSearch)
        {
            var afSearchTokens = new List<AFSearchToken>();
            var startTime = new AFTime(search.StartTime);
            var endTime = new AFTime(search.EndTime);            
            var attributeDelete = AFConfig.Config.GetAppSetting("AttributeDelete");
            
            // A temporary overlapped-mode search is built only to reuse its start/end time tokens.
            afSearchTokens.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped",AFSearchMode.Overlapped,startTime , endTime, null).Tokens);
            // The leading "|" names an attribute of the event frame itself.
            afSearchTokens.Add(new AFSearchToken(AFSearchFilter.Value,AFSearchOperator.Equal, bool.FalseString, $"|{attributeDelete}"));

            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                    afSearchTokens.Add(new AFSearchToken(AFSearchFilter.Template,
                        search.TemplateName, null));
            }
            
            // With a null attribute value no value filter is added, so the search matches on time
            // window, delete flag and template only.
            if (search.AttributeList?.Count >= 1  && attributeSearch?.Value != null)
            {
               afSearchTokens.Add(new AFSearchToken(AFSearchFilter.Value,
                    AFSearchOperator.Like, attributeSearch.Value.ToString().Replace(@"\", @"\\"), $"|{attributeSearch.Name}"));
            }
                
            return afSearchTokens;
        }

        public IEnumerable<EventFrameAF> GetEventsAirLossByRequest(SearchEvent search)
        {
            var listEventFrame = GetEventsLossAirOnMemory(search);
            // The result is sorted newest first by StartTime after conversion.
            return GetEventFramesAFFromAFEventFramesForSearch(listEventFrame.ToList()).OrderByDescending(x=>x.StartTime);
        }

        /// <summary>
        /// Area, Subárea and Disciplina take the first matching entry's value, or an empty string
        /// when absent. Each Linha entry is split on commas, and one search runs per piece. A null
        /// or empty AttributeList, or one without Linha, returns an empty list.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsLossAirOnMemory(SearchEvent search)
        {
            List<AFEventFrame> list = new List<AFEventFrame>();

            if (search.StartTime > search.EndTime)
            {
                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            using (new AFProbe("GetEventsByRequest", GetPISystem()))
            {
                if (search.AttributeList?.Count >= 1)
                {
                    // FirstOrDefault().ToString() requires a non-null value whenever the named
                    // entry exists.
                    var area = search.AttributeList.Where(a => a.Name.Equals("Área")).Count() > 0 ?
                      search.AttributeList.Where(a => a.Name.Equals("Área")).Select(a => a.Value).FirstOrDefault().ToString() : "";

                    var subArea = search.AttributeList.Where(a => a.Name.Equals("Subárea")).Count() > 0 ?
                       search.AttributeList.Where(a => a.Name.Equals("Subárea")).Select(a => a.Value).FirstOrDefault().ToString() : "";
                    var disciplina = search.AttributeList.Where(a => a.Name.Equals("Disciplina")).Count() > 0 ?
                     search.AttributeList.Where(a => a.Name.Equals("Disciplina")).Select(a => a.Value).FirstOrDefault().ToString() : "";

                    foreach (var linha in search.AttributeList.Where(a => a.Name.Equals("Linha")))
                    {
                        // Example: the value ["L1","L2"] splits into two pieces that still carry
                        // brackets and quotes; GetListAFSearchTokenLossAir strips those off.
                        foreach (var valor in linha.Value.ToString().Split(','))
                        {
                            var eventFramesSearch = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames Events by Request",
                           GetListAFSearchTokenLossAir(search, valor, area, subArea, disciplina))
                            {
                                ThrowOnError = true,
                                CacheTimeout = TimeSpan.FromMinutes(0),
                                CacheInterval = TimeSpan.FromMinutes(0)
                            };

                            // FindObjects is enumerated once for the emptiness check and again for
                            // the loop below.
                            if (eventFramesSearch.FindObjects().ToList().Count() > 0)
                            {
                                foreach (var eventFrame in eventFramesSearch.FindObjects().ToList())
                                {
                                    if (eventFrame != null)
                                    {
                                        list.Add(eventFrame);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the filter for one line value: overlapped time window, delete attribute equal to
        /// "False", the configured template, and Like matches on area, subárea, discipline and
        /// line.
        /// </summary>
        private IList<AFSearchTokenBase> GetListAFSearchTokenLossAir(SearchEvent search, string valor, string area, string subArea, string disciplina)
        {
            var afSearchTokens = new List<AFSearchTokenBase>();
            var startTime = new AFTime(search.StartTime);
            var endTime = new AFTime(search.EndTime);
            var attributeDelete = AFConfig.Config.GetAppSetting("AttributeDelete");
            var templateHistoryLoss = AFConfig.Config.GetAppSetting("NameTemplate");
            // Overwrites the caller's SearchEvent.TemplateName with the configured template, so
            // the caller's object keeps that value after the call; the check below then skips only
            // when the setting is empty.
            search.TemplateName = templateHistoryLoss;

            afSearchTokens.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped", AFSearchMode.Overlapped, startTime, endTime, null)
                .TokenCollection.ToList());
            // Same deleted-flag filter as the discipline search: only frames whose delete
            // attribute equals "False" match.
            afSearchTokens.Add(new AFSearchToken(AFSearchFilter.Value, AFSearchOperator.Equal, bool.FalseString, $"|{attributeDelete}"));

            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                afSearchTokens.Add(new AFSearchFilterToken(AFSearchFilter.Template,
                        search.TemplateName, AFSearchOperator.Equal));
            }


            if (search.AttributeList?.Count >= 1)
            {
                // Without any Linha entry, a Value token with the text "Error" is added and the
                // list is returned without the area and line filters.
                if (search.AttributeList.Where(a => a.Name.Equals("Linha")).Count() == 0)
                {
                    afSearchTokens.Add(new AFSearchToken(AFSearchFilter.Value,
                         "Error", null));
                    return afSearchTokens;
                }

                // An empty string means the criterion was absent, so no token is added for it.
                if (area != "")
                {
                    afSearchTokens.Add(new AFSearchValueToken("Área", area,
                    AFSearchOperator.Like, AFSearchValueType.String, null));
                }

                if (subArea != "")
                {
                    afSearchTokens.Add(new AFSearchValueToken("Subárea", subArea,
                    AFSearchOperator.Like, AFSearchValueType.String, null));
                }

                if (disciplina != "")
                {
                    afSearchTokens.Add(new AFSearchValueToken("Disciplina", disciplina,
                    AFSearchOperator.Like, AFSearchValueType.String, null));
                }

                // Brackets, double quotes and surrounding spaces are removed, e.g. the piece "L2"]
                // becomes L2 before the Like match.
                afSearchTokens.Add(new AFSearchValueToken("Linha",
                    valor.Replace("[", "").Replace("]", "").Replace("\"", "").Trim(),
                    AFSearchOperator.Like,
                    AFSearchValueType.String,
                    null));
            }

            // The caller passes this list directly to a new AFEventFrameSearch, one search per
            // line value.
            return afSearchTokens;
        }
    }
}
