/*
 * Assigns sequential IDs to AF event frames, sorts event frame lists, and runs the validity checks
 * that event edit, unify, split and permission operations rely on. Gap-filling starts from the
 * highest existing sequential ID and then searches, in start-time order, for non-deleted frames of
 * the configured template whose sequential attribute is still 0. Each of those frames gets the
 * next number and is checked back in. The check methods return nothing and report failure only by
 * throwing typed exceptions. Callers run them before they change an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Factory;
using Melrovio.DallaTra.Log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Service.Service.Contracts;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Util;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using OSIsoft.AF.Data;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Service.Infrastructure;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;
using FileConfig = Melrovio.DallaTra.Configuration.FileConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        /// <summary>
        /// Finds the highest sequential ID held by manual-template event frames that overlap the
        /// configured time window. Returns 0 when none is found.
        /// </summary>
        private int GetLastInsertedSequentialPerdaManualID()
        {
            string templateName = AFConfig.Config.GetAppSetting("NameTemplateManual");
            string attributeNameSequential = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");

            string startTimeSequential = FileConfig.ConfigFile.GetAppSetting("StartTimeIDSequential");

            string endTimeSequential = FileConfig.ConfigFile.GetAppSetting("EndTimeIDSequential");

            AFDatabase database = GetDatabaseAF();

            AFElementTemplate elementTemplate = database.ElementTemplates[templateName];

            List<int> listIds = new List<int>();

            // Only good-quality values are kept, and at most 100000 are read. The sort on the raw
            // value here is not relied on, because the parsed integers are sorted again below.
            List<string> resultAttributes = AFAttribute.FindEventFrameAttributes(database, AFSearchMode.Overlapped, startTimeSequential, endTimeSequential,
                            null, null, null, null, elementTemplate, null, attributeNameSequential, null, TypeCode.String, true, AFSortField.StartTime, AFSortOrder.Descending, 0, 100000)
                .GetValue().Where(x => x.IsGood).OrderByDescending(x => x.Value).Select(x => x.ToString()).ToList();
 
            foreach (var id in resultAttributes)
            {
                int number = 0;

                // A comma decimal separator becomes a dot, so "12,0" and "12.0" both split to "12"
                // and give 12. Only the integer part is ever parsed.
                string normalizedId = id.Replace(",", ".");

                // A blank value skips parsing and still adds 0 to the list, which never beats a
                // real ID in the descending sort.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    if (normalizedId.Contains("."))
                    {
                        number = int.Parse(normalizedId.Split('.')[0]);
                    }
                    else
                    {
                        number = int.Parse(normalizedId);
                    }
                } 
                listIds.Add(number);
            }

            listIds = listIds.OrderByDescending(x => x).ToList();
 
            // FirstOrDefault gives 0 when no attribute values were found.
            return listIds.FirstOrDefault();

        }


        /// <summary>
        /// Blank arguments fall back to the PI relative time range "-3mo" to "*", that is, three
        /// months ago to now.
        /// </summary>
        public void UpdateSequentialIds(string startTimeConfig, string endTimeConfig)
        {
            if (string.IsNullOrWhiteSpace(startTimeConfig))
            {
                startTimeConfig = "-3mo";
            }
            if (string.IsNullOrWhiteSpace(endTimeConfig))
            {
                endTimeConfig = "*";
            }
            this.ProcessEventFramesWithoutSequentialID(startTimeConfig, endTimeConfig);
        }

        /// <summary>
        /// Same as the overload above, but reads the window from the file configuration and applies
        /// the same fallbacks.
        /// </summary>
        public void UpdateSequentialIds()
        {

            string startTimeSequential = FileConfig.ConfigFile.GetAppSetting("StartTimeIDSequential");

            string endTimeSequential = FileConfig.ConfigFile.GetAppSetting("EndTimeIDSequential");

            if (string.IsNullOrWhiteSpace(startTimeSequential))
            {
                startTimeSequential = "-3mo";
            }
            if (string.IsNullOrWhiteSpace(endTimeSequential))
            {
                endTimeSequential = "*";
            }
            this.ProcessEventFramesWithoutSequentialID(startTimeSequential, endTimeSequential);
        }

        /// <summary>
        /// Numbers, in start-time order, the non-deleted event frames of the configured template
        /// whose sequential ID is still 0. Numbering continues from the last inserted ID.
        /// </summary>
        private void ProcessEventFramesWithoutSequentialID(string startTime, string endTime)
        {
            List<EventFrameAF> eventFrames = new List<EventFrameAF>();
            List<AFEventFrame> aFEventFrames = new List<AFEventFrame>();
            var sTime = new AFTime(startTime);
            var eTime = new AFTime(endTime);

            // A reversed window is rejected before any AF search runs.
            if (sTime > eTime)
            {
                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            using (AFProbe probe = new AFProbe("GetEventsByRequest", this.GetPISystem()))
            {
                //// query 1
                var searchConfig = new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped", AFSearchMode.Overlapped, sTime, eTime, null);

                List<AFSearchToken> tokenList = new List<AFSearchToken>();

                tokenList.AddRange(searchConfig.Tokens);

                string attributeDelete = AFConfig.Config.GetAppSetting("AttributeDelete");
                // Excludes frames whose delete flag attribute is not the string "False".
                tokenList.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, bool.FalseString, "|" + attributeDelete));

                //// sequencia igual a 0
                var attributeNameSequential = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");
                tokenList.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, "0", "|" + attributeNameSequential));

                var templateName = AFConfig.Config.GetAppSetting("NameTemplate");
                AFElementTemplate template = this.GetDatabaseAF().ElementTemplates[templateName];
                
                tokenList.Add(new AFSearchToken(AFSearchFilter.Template, template.Name, null));

                // query 2
                AFEventFrameSearch query = new AFEventFrameSearch(this.GetDatabaseAF(), "Find EventFrames Events by Request", tokenList) {ThrowOnError = true};

                // Zero cache settings make the search read current server data. Numbers assigned
                // in an earlier run are then not seen as still 0.
                query.CacheTimeout = TimeSpan.FromMinutes(0);
                query.CacheInterval = TimeSpan.FromMinutes(0);

                var resultSearch = query.FindEventFrames();

                // resultado orderby
                var result = resultSearch.OrderBy(x => x.StartTime).ToList();

                if (result.Count > 0)
                {
                    int id = this.GetLastInsertedSequentialID();

                    foreach (var item in result)
                    {

                        // A frame without the sequential attribute is skipped and does not use up
                        // a number.
                        var attribute = item.Attributes[attributeNameSequential];

                        //verifica se existe atributo


                        if (attribute != null)
                        {
                            id++;

                            // The frame is unlocked first, because a locked frame cannot be
                            // checked out. The change is then written inside a check-out and
                            // check-in pair.
                            if (item.IsLocked)
                            {
                                item.Unlock();
                            }
                            item.CheckOut();

                            this._attributeService.SetAttributeValue(attribute, id);

                            item.CheckIn();
                        }
                    }
                    return;
                }

                 
            }
        }

        /// <summary>
        /// Returns the frames sorted by a column name. A sort of 1 is ascending, and 0 or any other
        /// value is descending. An empty sortField means StartTime descending.
        /// </summary>
        public List<AFEventFrame> OrderBySort(List<AFEventFrame> aFEventFrames, string sortField, int sort = 0)
        {
            List<AFEventFrame> aFEvents = new List<AFEventFrame>();
 
            if (string.IsNullOrEmpty(sortField))
            {
                sortField = "StartTime";
                sort = 0;
            }
             

            string attrNameSequentialID = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");
            switch (sort)
            {
                case 0:
                default:
                    switch (sortField)
                    {
                        // "Status" sets no order, so aFEvents stays empty and the input list is
                        // returned unchanged.
                        case "Status":
                            break;
                        case "TemplateName":
                            aFEvents = aFEventFrames.OrderByDescending(x => x.Analysis?.Name).ToList();
                            break;
                        case "StartTime":
                            aFEvents = aFEventFrames.OrderByDescending(x => x.StartTime).ToList();
                            break;
                        case "EndTime":
                            aFEvents = aFEventFrames.OrderByDescending(x => x.EndTime).ToList();
                            break;
                        case "DurationView":
                            aFEvents = aFEventFrames.OrderByDescending(x => x.Duration).ToList();
                            break;
                        case "ID Sequencial":
                            aFEvents = aFEventFrames.OrderByDescending(x => x.GetIdAttributeValue(attrNameSequentialID)).ToList();
                            break;
                        default:
                            // Any other name is treated as an attribute name and compared by the
                            // string form of its value. A missing attribute or value gives null.
                            // Numbers therefore sort as text, so "10" comes before "9" when
                            // ascending.
                            aFEvents = aFEventFrames.OrderByDescending(x => x.Attributes[sortField]?.GetValue().Value?.ToString()).ToList();
                            break;
                    }
                    break;
                case 1:
                    switch (sortField)
                    {
                        case "Status":
                            break;
                        case "TemplateName":
                            aFEvents = aFEventFrames.OrderBy(x => x.Analysis?.Name).ToList();
                            break;
                        case "StartTime":
                            aFEvents = aFEventFrames.OrderBy(x => x.StartTime).ToList();
                            break;
                        case "EndTime":
                            aFEvents = aFEventFrames.OrderBy(x => x.EndTime).ToList();
                            break;
                        case "DurationView":
                            aFEvents = aFEventFrames.OrderBy(x => x.Duration).ToList();
                            break;
                        case "ID Sequencial":
                            aFEvents = aFEventFrames.OrderBy(x => x.GetIdAttributeValue(attrNameSequentialID)).ToList();
                            break;
                        default:
                            aFEvents = aFEventFrames.OrderBy(x => x.Attributes[sortField]?.GetValue().Value?.ToString()).ToList();
                            break;
                    }
                    break;
            }
            // The input list is also returned as-is when it is empty.
            if (aFEvents.Count > 0)
            {
                return aFEvents;
            }
            return aFEventFrames;
        }

        /// <summary>
        /// Throws when another event of the same template on the same "Linha" line overlaps this
        /// event's period. The event itself is excluded by ID.
        /// </summary>
        private void CheckExistingEventInPeriod(EventFrameAF eventFrame)
        {
            this.CheckStartTimeAndEndTimeIsValid(eventFrame.StartTime, eventFrame.EndTime);

            var events = this.GetEventsByRequest(new SearchEvent { StartTime = eventFrame.StartTime, EndTime = eventFrame.EndTime, TemplateName = eventFrame.Template?.Name });

            List<EventFrameAF> lista = new List<EventFrameAF>();

            foreach (var evnt in events)
            {
                // This assumes every returned event has a "Linha" attribute with a value.
                var eventLine = evnt.Attributes.Where(x => x.Name == "Linha").FirstOrDefault().Value.ToString();
                if (!evnt.ID.Equals(eventFrame.ID) && eventLine == eventFrame.Line)
                {
                    lista.Add(evnt);
                }                
            }

            if (lista.Any())
            {
                throw new ExistingEventException(MessageException.ExistingEventInPeriod());
            }
        }

        /// <summary>
        /// Throws when any event of the same template overlaps the period and is not among
        /// idEvents. Unlike the overload above, the line is not compared.
        /// </summary>
        private void CheckExistingEventInPeriod(EventFrameAF eventFrame, List<Guid> idEvents)
        {
            this.CheckStartTimeAndEndTimeIsValid(eventFrame.StartTime, eventFrame.EndTime);

            var events = this.GetEventsByRequest(new SearchEvent { StartTime = eventFrame.StartTime, EndTime = eventFrame.EndTime, TemplateName = eventFrame.Template?.Name });

            // Events listed in idEvents, such as the ones being merged, are not counted as
            // conflicts.
            var eventsFiltered = events.Where(x => !idEvents.Contains(x.ID)).ToList();

            if (eventsFiltered.Any())
            {
                throw new ExistingEventException(MessageException.ExistingEventInPeriod());
            }
        }

        /// <summary>
        /// Parsing uses DateTime.TryParse with the current culture's formats.
        /// </summary>
        public static bool IsDateTime(string txtDate)
        {
            DateTime tempDate;
            return DateTime.TryParse(txtDate, out tempDate);
        }

        /// <summary>
        /// Unifying needs at least two events. Fewer than two throws before the interval check
        /// runs.
        /// </summary>
        private void CheckIsPossibleUnifyEvents(List<EventFrameAF> listEventFrames)
        {
            if (listEventFrames.Count < 2)
            {
                throw new NumberUnselectedMinimumStopsException(MessageException.NumberUnselectedMinimumOccurrences());
            }

            this.CheckIsEndTimeGreatherThenMaxTime(listEventFrames);
        }

        private void CheckStartTimeAndEndTimeIsValid(DateTime startTime, DateTime? endTime)
        {
            AFTime sTime = new AFTime(startTime);

            AFTime eTime = new AFTime(endTime);

            // A null end time means an open event, so only a closed event has its order checked.
            if (endTime != null && sTime > eTime)
            {
                throw new StartTimeIsGreaterThanEndTimeException(MessageException.StartTimeIsGreaterThanEndTime());
            }
        }

        /// <summary>
        /// Sorts the events by start time and compares each event with the one after it. The
        /// configured maximum gap is parsed as a TimeSpan, such as "00:30:00".
        /// </summary>
        private void CheckIsEndTimeGreatherThenMaxTime(List<EventFrameAF> listEvents)
        {
            listEvents = listEvents.OrderBy(x => x.StartTime).ToList();

            // A missing or malformed setting makes TimeSpan.Parse throw.
            TimeSpan timeMaxInterval = TimeSpan.Parse(AFConfig.Config.GetAppSetting("TimeMaxIntervalUnifyEvents"));

            foreach (var eventItem in listEvents)
            {
                int index = listEvents.IndexOf(eventItem);

                if (eventItem != listEvents.Last())
                {
                    var nextEventItem = listEvents.ElementAt(index + 1);

                    if (eventItem.EndTime + timeMaxInterval < nextEventItem.StartTime)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only events with an end time can be split. An open event throws, and the message
        /// includes its ID.
        /// </summary>
        private void CheckIsPossibleSplitEvent(EventFrameAF evnt)
        {
            if (evnt.EndTime == null)
            {
                throw new StopWithoutEndTimeException(MessageException.StopWithoutEndTime(evnt.ID.ToString()));
            }
        }

        /// <summary>
        /// Decides whether the current Windows user belongs to the security group named after the
        /// event's area and discipline. Throws when that group does not exist.
        /// </summary>
        private bool HasPermissionToPointDetailedEvent(EventFrameAF eventFrame)
        {
            bool hasPermission = false;

            string generalPrefixName = AFConfig.Config.GetAppSetting("PrefixNameIdentity");

            // The "Área" and discipline attributes hold GUID references, which are parsed below to
            // look up the names.
            var areaId = eventFrame.Attributes.Where(x => x.Name == "Área").FirstOrDefault().ValueReference;

            var disciplineId = eventFrame.Attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeNameDiscipline")).FirstOrDefault().ValueReference;

            var area = new AreaService().GetById(Guid.Parse(areaId.ToString()));

            var discipline = new DisciplineService().GetById(Guid.Parse(disciplineId.ToString()));

            // The group name is built as prefix + " - " + area + " " + discipline. For example,
            // prefix P, area A and discipline D give "P - A D". The first matching identity is
            // used.
            var securityIdentity = this._securityService.GetSecurityIdentitiesWithUserNames(generalPrefixName + " - " + area.Name + " " + discipline.Name).FirstOrDefault();

            var currentUser = _authorizeService.GetWindowsIdentity();

            if (securityIdentity == null)
            {
                throw new ItemNotFoundException("Erro ao checar a permissão do usuário. Verifique se o grupo " + area.Name + " " + discipline.Name + " existe na tela de emails e se o usuário possui permissão neste grupo!");
            }

            // Users are matched by comparing AccountDisplayName with the Windows identity name.
            if (securityIdentity.Users.Any(x => x.AccountDisplayName == currentUser.Name))
            {
                hasPermission = true;
            }

            return hasPermission;
        }


        /// <summary>
        /// Loads the discipline events in memory, converts them to EventFrameAF, and orders them by
        /// ID.
        /// </summary>
        public EventFrameDTO GetEventsByRequestLossPeriodo(SearchEvent search)
        {
            var listEvent = GetEventsDisciplineOnMemory(search);
            
            var orderedEventFrames = GetEventFramesAFFromAFEventFrames(listEvent.ToList(), search).OrderBy(x => x.ID);

            return new EventFrameDTO()
            {
                EventFrames = orderedEventFrames.ToList(),
                TotalRecords = listEvent.Count(),
            };
        }
       
    }
}
