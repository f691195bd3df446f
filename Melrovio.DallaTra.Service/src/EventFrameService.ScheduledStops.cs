/*
 * Reconciles pending scheduled stops against the previous day's unplanned stoppage event frames in
 * AF, and provides the event-frame searches behind that job and behind the scheduled and planned
 * stop queries. GetSchedulerStop loads yesterday's frames through GetEventsOnMemorySchedulerStop,
 * whose filter tokens come from GetListAFSearchTokenBaseSchedulerStop. For each pending stop it
 * picks the longest matching unplanned frame. It then either relabels that frame as a planned stop
 * or splits it into a planned part and an unplanned remainder, marks the stop executed and checks
 * the AF database in. The other searches run one AF query per comma-separated value of a request
 * attribute and collect the hits, filtering further in memory where needed.
 */
using Melrovio.DallaTra.Configuration.AFConfig;
using Melrovio.DallaTra.Enum;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.TableModel;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.CustomException;
using EnumStatusEvent = Melrovio.DallaTra.Enum.Enums.EnumStatusEvent;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        public void GetSchedulerStop()
        {
            DateTime hj = DateTime.Now;

            DateTime ontem = hj.AddDays(-1);

            // Because the search uses overlap mode, frames that started before this window but run
            // into it are also returned; the start-date match below then drops those whose start
            // date differs from the stop's date.
            DateTime startDate = new DateTime(ontem.Year, ontem.Month, ontem.Day, 00, 00, 01);
            DateTime? endDate = new DateTime(ontem.Year, ontem.Month, ontem.Day, 23, 59, 59);

            var parms = new SearchEvent
            {
                StartTime = startDate,
                EndTime = endDate,
                IsDefault = true
            };

            var events = GetEventsOnMemorySchedulerStop(parms);

            var resultatos = GetEventFramesAFFromAFEventFramesForSearch(events.ToList()).OrderByDescending(x => x.StartTime);
            // A stop with no matching frame stays pending and is tried again on the next run, but
            // each run only sees the previous day's frames.
            var paradasPendentes = _scheduledStopService.FindAll().Where(s => s.Executed == false);
            
            foreach (ScheduledStop stop in paradasPendentes)
            {
                // stop.Time is treated as hours, since it is compared with
                // CalcularHorasEntreDatas. Example: Time = 2 gives minimo 1.4 and maximo 2.2, so a
                // 1-hour frame is ignored, a 2-hour frame is relabelled in place and a 3-hour
                // frame is split.
                double minimo = 0.7 * stop.Time;
                double maximo = 1.1 * stop.Time;
                
                // Area and line are loaded only so their names can be compared with the candidate
                // frames' attribute values.
                var area = new AreaService().GetById(Guid.Parse(stop.AreaId.ToString()));
                var line = new LineService().GetById(Guid.Parse(stop.LineId.ToString()));
                // Candidates need an end time (CalcularHorasEntreDatas reads EndTime.Value), a
                // start date equal to stop.Date, more than minimo hours and Unplanned status. The
                // date test is an exact DateTime comparison, so stop.Date only matches if it has
                // no time of day. Ordering by duration puts the longest frame first, so that frame
                // is the one handled.
                var paradasCandidatas = resultatos.Where(ev => ev.EndTime.HasValue && CompararDatas(ev.StartTime.Date, stop.Date) == 0 && CalcularHorasEntreDatas(ev.StartTime, ev.EndTime) > minimo && ev.StatusEvent == EnumStatusEvent.Unplanned).ToList().OrderByDescending(ev => ev.Duration);

                OSIsoft.AF.AFDatabase bancoAF = GetDatabaseAF();
                foreach (var paradaCandidata in paradasCandidatas)
                {
                    // Line and area count as matched when any attribute of the frame has a value
                    // whose text equals the line or area name.
                    bool verificarSeTemLinha = paradaCandidata.Attributes.Where(even => even.Value.ToString().Equals(line.Name)).ToList().Count == 0 ? false : true;
                    bool verificarSeTemArea = paradaCandidata.Attributes.Where(even => even.Value.ToString().Equals(area.Name)).ToList().Count == 0 ? false : true;
                    // Takes the value of the attribute named "Evento", or an empty string when
                    // there is none; the case-insensitive check below requires it to name an
                    // unplanned stoppage.
                    string nameTypeEvent = paradaCandidata.Attributes.Where(even => even.Name.Equals("Evento")).ToList().Count>0?paradaCandidata.Attributes.Where(even => even.Name.Equals("Evento")).Select(a => a.Value).FirstOrDefault().ToString():"";
                    if (verificarSeTemLinha && verificarSeTemArea && !nameTypeEvent.Equals("")&& nameTypeEvent.ToLower().Equals("parada não planejada"))
                    {
                        AFEventFrame afEventFrame = GetAFEventFrameById(paradaCandidata.ID);

                        // These settings hold the names of the frame's event-name, end-time and
                        // event-ID attributes.
                        string attributeName = AFConfig.Config.GetAppSetting("AttributeNameEvento");
                        string attributeTime = AFConfig.Config.GetAppSetting("AttributeEndTime");
                        string attributeId = AFConfig.Config.GetAppSetting("AttributeIdEvento");

                        Event eventoStop = new EventService().GetByName("Parada Planejada");
                        Event eventoParadaNaoPlanejada = new EventService().GetByName(nameTypeEvent);
                        // A frame of up to maximo hours is relabelled in place by writing the
                        // planned-stop event's name and ID into the event attributes, timestamped
                        // at the frame's start. If no "Parada Planejada" event exists, this
                        // relabelling is skipped.
                        if (eventoStop != null && CalcularHorasEntreDatas(paradaCandidata.StartTime, paradaCandidata.EndTime) <= maximo)
                        {
                            _attributeService.SetAttributeValueEventFrame(afEventFrame, eventoStop.Name, attributeName, new AFTime(afEventFrame.StartTime));
                            _attributeService.SetAttributeValueEventFrame(afEventFrame, eventoStop.ID, attributeName, attributeId, new AFTime(afEventFrame.StartTime));

                          
                        }
                        // The stop is marked executed once a matching unplanned stoppage has been
                        // handled, even an overrun. Only that one (the longest) is handled for the
                        // stop; the loop ends after its check-in.
                        stop.Executed = true;
                        new ScheduledStopService().Edit(stop);
                        // An overrun is split: a new frame takes the planned part, and the
                        // original frame keeps the excess as an unplanned stoppage.
                        if (CalcularHorasEntreDatas(paradaCandidata.StartTime, paradaCandidata.EndTime) > maximo)
                        {
                            #region criar evento old event perda real

                            AFEventFrame oldAFEventFrame = GetAFEventFrameById(paradaCandidata.ID);

                            // Refreshing the database before building the new frame picks up
                            // server-side changes.
                            bancoAF.Refresh();


                            // The new frame uses the original's template and is first named from
                            // the template name and the start time, then renamed by
                            // SetNameEventFrame.
                            AFEventFrame newEventFrameRealLoss = new AFEventFrame(bancoAF, $"{oldAFEventFrame.Template.Name} {paradaCandidata.StartTime}", oldAFEventFrame.Template);

                            AFAttribute attribute = newEventFrameRealLoss.Attributes[AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")];

                            if (attribute != null)
                            {
                                // The new frame gets the next sequential ID, one above the last
                                // one inserted.
                                int lastSequencialId = GetLastInsertedSequentialPerdaManualID();
                                attribute.SetValue(new AFValue(attribute, lastSequencialId + 1, paradaCandidata.StartTime));
                            }
                            newEventFrameRealLoss.PrimaryReferencedElement = oldAFEventFrame.PrimaryReferencedElement;

                            // The new frame covers the first maximo hours. For a frame from 08:00
                            // to 11:00 with maximo 2.2, it runs from 08:00 to 10:12.
                            SetStartTimeAndAddHoursEndTime(newEventFrameRealLoss, paradaCandidata, maximo);

                            SetNameEventFrame(newEventFrameRealLoss);

                            // The original frame is shortened to the remainder and starts one
                            // second after the new frame ends, so the two frames never share an
                            // instant: 10:12:01 to 11:00 in the same example. Its Evento attribute
                            // keeps the unplanned value.
                            SetAddSecoundsStartTimeAndEndTime(afEventFrame, paradaCandidata, maximo, 1);
                            paradaCandidata.Attributes.ForEach(x =>
                            {
                                // Attribute names are resolved from their IDs on the old frame so
                                // the values can be matched to attributes of the new frame and
                                // copied.
                                x.Name = _attributeService.GetAFAttributeNameFromID(x, oldAFEventFrame);
                            });

                            var resultado = _attributeService.GetValuesForAttributesUpdatesEventBaseScheduler(newEventFrameRealLoss, oldAFEventFrame, paradaCandidata.Attributes);

                            _attributeService.UpdateValuesEventFrames(resultado);
                            // The planned-stop labels on the new frame are timestamped at
                            // afEventFrame.StartTime, which by now is the shifted start of the
                            // remainder.
                            _attributeService.SetAttributeValueEventFrame(newEventFrameRealLoss, eventoStop.Name, attributeName, new AFTime(afEventFrame.StartTime));
                            _attributeService.SetAttributeValueEventFrame(newEventFrameRealLoss, eventoStop.ID, attributeName, attributeId, new AFTime(afEventFrame.StartTime));
                            #endregion

                        }
                        // The check-in saves the relabelled, shortened and new frames to the AF
                        // server.
                        GetDatabaseAF().CheckIn();
                        break;
                    }


                }
                

            }
        }


        /// <summary>
        /// Runs one uncached AF search with the scheduler tokens and throws InvalidDateException
        /// when the start is after the end.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsOnMemorySchedulerStop(SearchEvent search)
        {
            IEnumerable<AFEventFrame> afEventFrames;
            if (search.StartTime > search.EndTime)
            {
                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            // The probe wraps the search under a named measurement. Zero cache timeout and
            // interval make the results come from the server rather than from a cached result set.
            using (var probAF = new AFProbe("GetEventsByRequest", GetPISystem()))
            {

                var searchByAttribute = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames Events by Request", GetListAFSearchTokenBaseSchedulerStop(search))
                {
                    ThrowOnError = true,
                    CacheTimeout = TimeSpan.FromMinutes(0),
                    CacheInterval = TimeSpan.FromMinutes(0)
                };
                afEventFrames = searchByAttribute.FindObjects();


            }

            return afEventFrames;

        }
        /// <summary>
        /// Builds the scheduler search filter from the time window, the configured template,
        /// optional exact attribute matches and the delete flag.
        /// </summary>
        private List<AFSearchTokenBase> GetListAFSearchTokenBaseSchedulerStop(SearchEvent search)
        {
            List<AFSearchTokenBase> tokensList = new List<AFSearchTokenBase>();
            // The time tokens are taken from an overlap search that is built only for its token
            // collection.
            AFTime startTime = new AFTime(search.StartTime);
            AFTime endTime = new AFTime(search.EndTime);
            string deleted = AFConfig.Config.GetAppSetting("AttributeDelete");
            string templateName = AFConfig.Config.GetAppSetting("NameTemplate");
            // The configured template name is written back into the caller's SearchEvent, so the
            // caller sees it after the call.
            search.TemplateName = templateName;


            //Recupera dados de acordo com a data,
            tokensList.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped", AFSearchMode.Overlapped, startTime, endTime).TokenCollection.ToList());

            #region Where inicial de delete e time
            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                tokensList.Add(new AFSearchFilterToken(AFSearchFilter.TemplateName, search.TemplateName, AFSearchOperator.Equal));
            }
            #endregion


            // Each attribute with a non-null value adds an exact string match; the leading "|"
            // addresses an attribute of the frame. GetSchedulerStop passes no attribute list, so
            // for that job only the time, template and delete filters apply.
            if (search.AttributeList?.Count >= 1)
            {
                foreach (var attribute in search.AttributeList)
                {
                    if (attribute?.Value != null)
                    {
                        tokensList.Add(new AFSearchValueToken("|" + attribute.Name,
                            string.Format("{0}", attribute.Value), AFSearchOperator.Equal,
                            AFSearchValueType.String));
                    }
                }

            }
            // Only frames whose delete attribute reads exactly "False" as a string are kept.
            tokensList.Add(new AFSearchValueToken("|" + deleted, string.Format("{0}", bool.FalseString), AFSearchOperator.Equal,
                           AFSearchValueType.String));

            return tokensList;
        }
        #region criar evento

        /// <summary>
        /// Sets the frame's window from evnt's start to that start plus horas hours.
        /// </summary>
        private void SetStartTimeAndAddHoursEndTime(AFEventFrame afEventFrame, EventFrameAF evnt, double horas)
        {
            afEventFrame.SetStartTime(evnt.StartTime);
            afEventFrame.SetEndTime(AdicionarHoras(evnt.StartTime, horas));

        }
        /// <summary>
        /// Moves the frame's start to horas hours plus segundos seconds after evnt's start and sets
        /// its end to evnt's end, leaving the part after the first window.
        /// </summary>
        private void SetAddSecoundsStartTimeAndEndTime(AFEventFrame afEventFrame, EventFrameAF evnt, double horas, int segundos)
        {
            TimeSpan ts = TimeSpan.FromHours(horas);

            afEventFrame.SetStartTime(evnt.StartTime.Add(ts).AddSeconds(segundos));
            afEventFrame.SetEndTime(evnt.EndTime);

        }
        /// <summary>
        /// TimeSpan.FromHours keeps fractions, so 2.2 hours adds 2 hours and 12 minutes.
        /// </summary>
        private DateTime AdicionarHoras(DateTime data,double horas)
        {
            // Cria uma instância da classe TimeSpan com base no número de horas inserido pelo usuário.
            TimeSpan ts = TimeSpan.FromHours(horas);
            return data.Add(ts);
        }
        private  DateTime AdicionarSegundos(DateTime data,int segundo)
        {

            return data.AddSeconds(segundo);
        }

        #endregion

        #region teste de datas

        /// <summary>
        /// Returns a negative, zero or positive value; zero only when both values have the same
        /// ticks.
        /// </summary>
        private int CompararDatas(DateTime data1,DateTime data2)
        {
            return data1.CompareTo(data2);
        }
        /// <summary>
        /// The result is fractional and can be negative: 90 minutes gives 1.5. A null dataFinal
        /// throws InvalidOperationException, so callers filter on EndTime.HasValue first.
        /// </summary>
        private double CalcularHorasEntreDatas(DateTime dataInicial, DateTime? dataFinal)
        {

           return (dataFinal.Value - dataInicial).TotalHours;
        }
        #endregion

        /// <summary>
        /// Fetches through GetEventsOnMemoryScheduledStop, converts the frames and lists the newest
        /// first.
        /// </summary>
        public IEnumerable<EventFrameAF> GetEventsScheduledPlannedStopByRequest(SearchEvent search)
        {
            var listOfEveFrames = GetEventsOnMemoryScheduledStop(search);
            return GetEventFramesAFFromAFEventFramesForSearch(listOfEveFrames.ToList()).OrderByDescending(x => x.StartTime);
        }
        /// <summary>
        /// Runs a separate search for each comma-separated piece of every attribute's value and
        /// merges the hits into one list, so a frame found by several pieces appears once per
        /// match. An empty or missing attribute list returns an empty list.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsScheduledPlannedStopOnMemory(SearchEvent search)
        {
            List<AFEventFrame> afEventFrames = new List<AFEventFrame>();

            if (search.StartTime > search.EndTime)
            {

                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            using (var probAF = new AFProbe("GetEventsByRequest", GetPISystem()))
            {
                if (search.AttributeList?.Count >= 1)
                {
                    foreach (var attribute in search.AttributeList)
                    {
                        foreach (var line in attribute.Value.ToString().Split(','))
                        {
                            var searchByAttribute = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames Events by Request", GetListAFSearchTokenScheduledPlannedStop(search, line, attribute.Name))
                            {
                                ThrowOnError = true,
                                CacheTimeout = TimeSpan.FromMinutes(0),
                                CacheInterval = TimeSpan.FromMinutes(0)
                            };
                            // The search runs once to test for results and again to enumerate
                            // them, and null entries are skipped.
                            if (searchByAttribute.FindObjects().ToList().Count() > 0)
                            {
                                foreach (var item in searchByAttribute.FindObjects().ToList())
                                {
                                    if (item != null)
                                    {
                                        afEventFrames.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }


            }

            return afEventFrames;

        }
        /// <summary>
        /// Builds the tokens for one attribute name and one value piece: the time window, delete
        /// flag, template and a Contains match.
        /// </summary>
        private IList<AFSearchTokenBase> GetListAFSearchTokenScheduledPlannedStop(SearchEvent search,string valor,string filtro)
        {
            List<AFSearchTokenBase> tokensList = new List<AFSearchTokenBase>();
            AFTime startTime = new AFTime(search.StartTime);
            AFTime endTime = new AFTime(search.EndTime);
            string deleted = AFConfig.Config.GetAppSetting("AttributeDelete");
            string templateName = AFConfig.Config.GetAppSetting("NameTemplate");
            search.TemplateName = templateName;

            //Recupera dados de acordo com a data,
            tokensList.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped", AFSearchMode.Overlapped, startTime, endTime).TokenCollection.ToList());
            #region Where inicial de delete e template Name
            // The delete attribute must equal the string "False".
            tokensList.Add(new AFSearchToken(AFSearchFilter.Attribute, AFSearchOperator.Equal, bool.FalseString, $"|{deleted}"));
            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                tokensList.Add(new AFSearchFilterToken(AFSearchFilter.TemplateName, search.TemplateName, AFSearchOperator.Equal));
            }
            #endregion


            // With an empty attribute list, an attribute token named "Error" with a null value
            // takes the place of the value filter, and the list returns early.
            if(search.AttributeList.Count() == 0)
            {
                tokensList.Add(new AFSearchToken(AFSearchFilter.Attribute, "Error"
                          , null));
                return tokensList;
            }
            // The piece is stripped of brackets and double quotes and then trimmed, so ["L1"
            // becomes L1. It is matched with Contains against the attribute named by filtro, which
            // is used as given with no "|" prefix.
            tokensList.Add(new AFSearchValueToken(filtro,
                       valor.Replace("[","").Replace("]","").Replace("\"", "").Trim(), AFSearchOperator.Contains,
                       AFSearchValueType.String));

            return tokensList;
        }


        #region  EventFrames Scheduled Stop
        /// <summary>
        /// Searches once per comma-separated value of each "Linha" attribute. Hits are then kept
        /// only if an "Área" entry and a "Disciplina" entry in the request contain the frame's own
        /// values for those attributes. Without at least one entry of each kind, nothing is
        /// returned.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsOnMemoryScheduledStop(SearchEvent search)
        {
            List<AFEventFrame> afEventFrames = new List<AFEventFrame>();

            if (search.StartTime > search.EndTime)
            {

                throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
            }

            using (var probAF = new AFProbe("GetEventsByRequest", GetPISystem()))
            {
                if (search.AttributeList?.Count >= 1)
                {
                    // Ir direto em linha e procurar linha
                    foreach (var linha in search.AttributeList.Where(a => a.Name.Equals("Linha")))
                    {
                        // Each line piece gets its own AF search, so a frame found for several
                        // lines is examined once per search.
                        foreach (var line in linha.Value.ToString().Split(','))
                        {
                            var searchByAttribute = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames Events by Request", GetListAFSearchTokenScheduledStop(search, line))
                            {
                                ThrowOnError = true,
                                CacheTimeout = TimeSpan.FromMinutes(0),
                                CacheInterval = TimeSpan.FromMinutes(0)
                            };
                            if (searchByAttribute.FindObjects().ToList().Count() > 0)
                            {
                                foreach (var item in searchByAttribute.FindObjects().ToList())
                                {
                                    if (item != null)
                                    {
                                        foreach (var area in search.AttributeList.Where(a => a.Name.Equals("Área")))
                                        {
                                            // The containment test works on substrings of the
                                            // request's raw value text. A filter of "A10,B2"
                                            // matches a frame whose Área is "A1", and a frame
                                            // matching several area entries is checked once for
                                            // each.
                                            if (area.Value.ToString().Contains(item.Attributes.GetValue().Where(a => a.Attribute.Name.Equals("Área")).FirstOrDefault().Value.ToString()))
                                            {
                                                foreach (var discipline in search.AttributeList.Where(a => a.Name.Equals("Disciplina")))
                                                {
                                                    // A frame is added once for each area and discipline
                                                    // pair it satisfies, so the list can hold
                                                    // duplicates.
                                                    if (discipline.Value.ToString().Contains(item.Attributes.GetValue().Where(a => a.Attribute.Name.Equals("Disciplina")).FirstOrDefault().Value.ToString()))
                                                    {
                                                        afEventFrames.Add(item);
                                                    }

                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }

            return afEventFrames;

        }

        #endregion
    }
}
