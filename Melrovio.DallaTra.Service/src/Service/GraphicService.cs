/*
 * Turns event frames fetched through the event-frame service into chart series of labelled values,
 * and builds default filter views from template attributes. Most chart methods convert the
 * request's times, fill a SearchEvent, fetch events, and split them with one of the grouping
 * helpers. Those helpers group by time bucket, by attribute value, or with the top-N cut in
 * RegroupEvents. Each group becomes a count, a sum of hours or a summed loss attribute. MTBF and
 * MTTR instead walk calendar slices from GetAllPartInPeriod and clip each event to its slice.
 * Methods write back into the request and event objects they receive, so those objects come back
 * changed.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.GraphicModel;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Util.Extensions;
using Melrovio.DallaTra.Portal.Model.TableModel;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Holds no state beyond the three injected services, so calls do not affect one another
    /// through the service itself; only the request and event objects passed around carry changes.
    /// </summary>
    public class GraphicService : IGraphicService
    {
        /// <summary>
        /// Source of every event list charted here; each chart method picks the query that fits it
        /// (general, maintenance, air loss or scheduled planned stop), and one method also reloads
        /// a full AF event frame by ID.
        /// </summary>
        private readonly IEventFrameService _eventFrameService;
        /// <summary>
        /// Supplies the template attributes offered by the search views and the configured ordering
        /// applied to the filter attributes.
        /// </summary>
        private readonly IAttributeService _attributeService;
        /// <summary>
        /// Read only by GetGraphicScheduledPlannedStop, which sums the planned tonnage of stops in
        /// the requested window.
        /// </summary>
        private readonly IScheduledStopService _scheduledStopService;

        /// <summary>
        /// Stores the three services as given; no argument is checked, so a null service fails only
        /// when a method first uses it.
        /// </summary>
        public GraphicService(IEventFrameService eventFrameService, IAttributeService attributeService, IScheduledStopService scheduledStopService)
        {
            _eventFrameService = eventFrameService;
            _attributeService = attributeService;
            _scheduledStopService = scheduledStopService;
        }

        /// <summary>
        /// Builds the default search screen: a window of the last seven days up to now, the
        /// attributes usable as filters and those usable for grouping. Both lists come from one
        /// de-duplicated set of template attributes, split by the category names held in two
        /// settings.
        /// </summary>
        public GraphicSearchView GetGraphicSearchForView()
        {
            GraphicSearchView graphicSearchView = new GraphicSearchView();

            // Category name that marks an attribute as usable for grouping; compared against each
            // attribute's CategoriesString below.
            string categoryAttributeAvailableGroupingGraphics = AFConfig.Config.GetAppSetting("CategoryAttributeAvailableGroupingGraphics");

            string categoryAttributeAvailableFilterGraphics = AFConfig.Config.GetAppSetting("CategoryAttributeAvailableFilterGraphics");

            // Fetched once and reused for both lists; Distinct relies on the equality that
            // AttributeAF defines.
            IEnumerable<AttributeAF> templatesAttributes = _attributeService.GetAttributesFromTemplatesAvailable().Distinct();

            // Both ends use DateTime.Now, so the default window is in local time and spans exactly
            // seven days, time of day included.
            graphicSearchView.StartTime = DateTime.Now.AddDays(-7);

            graphicSearchView.EndTime = DateTime.Now;

            graphicSearchView.FilterDataAttributes = templatesAttributes.Where(x => x.CategoriesString.Contains(categoryAttributeAvailableFilterGraphics)).OrderBy(x => x.Name);

            // Grouping attributes stay in plain name order; only the filter list gets the
            // configured ordering below.
            graphicSearchView.AttributesAvailableToGroup = templatesAttributes.Where(x => x.CategoriesString.Contains(categoryAttributeAvailableGroupingGraphics)).OrderBy(x => x.Name);

            string orderAttributesValue = AFConfig.Config.GetAppSetting("OrderAttributesGraphics");

            // The setting is split on commas only, so spaces around names stay part of each entry.
            // The resulting list and the de-duplicated filter attributes then go to
            // OrderByNameList, whose result replaces the name-sorted filter list.
            List<string> ordenationAttributes = orderAttributesValue.Split(',').ToList<string>();
            //ordenar as informações
            graphicSearchView.FilterDataAttributes = _attributeService.OrderByNameList(graphicSearchView.FilterDataAttributes.Distinct().ToList(), ordenationAttributes);

            return graphicSearchView;
        }

        /// <summary>
        /// Builds the default MTBF search screen: the last seven days up to now and, as Asher, the
        /// template attribute whose Name equals the NameTemplateElementLine setting.
        /// </summary>
        public GraphicSearchViewMTBF GetGraphicSearchForMTBF()
        {
            GraphicSearchViewMTBF graphicSearchView = new GraphicSearchViewMTBF();

            string attributeNameAsher = AFConfig.Config.GetAppSetting("NameTemplateElementLine");

            IEnumerable<AttributeAF> templatesAttributes = _attributeService.GetAttributesFromTemplatesAvailable().Distinct();

            graphicSearchView.StartTime = DateTime.Now.AddDays(-7);

            graphicSearchView.EndTime = DateTime.Now;

            // First throws InvalidOperationException when no template attribute carries the
            // configured name, so the setting has to match an existing attribute.
            graphicSearchView.Asher = templatesAttributes != null ?  templatesAttributes.First(x => x.Name == attributeNameAsher) : null;

            return graphicSearchView;
        }

        /// <summary>
        /// Same defaults and the same Asher lookup as the MTBF screen, returned in the MTTR view
        /// type.
        /// </summary>
        public GraphicSearchViewMTTR GetGraphicSearchForMTTR()
        {
            GraphicSearchViewMTTR graphicSearchView = new GraphicSearchViewMTTR();

            string attributeNameAsher = AFConfig.Config.GetAppSetting("NameTemplateElementLine");

            IEnumerable<AttributeAF> templatesAttributes = _attributeService.GetAttributesFromTemplatesAvailable().Distinct();

            graphicSearchView.StartTime = DateTime.Now.AddDays(-7);

            graphicSearchView.EndTime = DateTime.Now;

            graphicSearchView.Asher = templatesAttributes != null ? templatesAttributes.First(x => x.Name == attributeNameAsher) : null;

            return graphicSearchView;
        }

        /// <summary>
        /// Produces a Pareto series: one item per group from GetGroupingBaseParetoXY, valued by the
        /// measure chosen in InformationGraphic, sorted largest first, with a running percentage of
        /// the total in Accumulated. The request is changed in place, since its times are replaced
        /// by their local-time versions.
        /// </summary>
        public GraphicData GetGraphicDataForParetoXY(GraphicRequest graphicRequest)
        {
            // ToLocalTime converts a UTC value, leaves a Local value as it is and treats an
            // Unspecified value as UTC, so the DateTimeKind of the incoming value decides the
            // shift.
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            // A null EndTime stays null and is handed to the search as an open end.
            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            // Names of the attributes holding the two loss measures; which one is read depends on
            // InformationGraphic being LossT or LossM.
            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();

            // AttributeList is null when the request has no filter attributes.
            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsByRequest(searchEvent).ToList();

            // Materialised once, because each group is enumerated several times below.
            var groupings = GetGroupingBaseParetoXY(graphicRequest, listEvents).ToList();

            // AttributeGroupData must be set, since its PresentationName forms the title even when
            // FilterType groups by time bucket.
            graphicData.Label = graphicRequest.AttributeGroupData.PresentationName + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                // Events whose grouping value is null fall into a null-keyed group, which is shown
                // as Vazio.
                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                // An InformationGraphic other than the four handled here leaves ItemValue unset,
                // though the item is still added.
                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    // Durations are summed in hours and rounded to two places: events of 1 h 30
                    // min and 45 min give 2.25.
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    // Each event contributes the parsed value of its first attribute with the
                    // configured loss name. An event without that attribute, or without a value,
                    // adds 0.
                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }

                graphicDataItems.Add(graphicDataItem);
            }

            // Total of all item values, taken before sorting; it is the 100 percent reference for
            // Accumulated.
            double soma = graphicDataItems.Select(x => Convert.ToDouble(x.ItemValue)).Sum();

            double cumulativeValue = 0;

            // Sorting largest first makes Accumulated grow from the biggest contributor, which is
            // the shape a Pareto curve needs.
            graphicDataItems = graphicDataItems.OrderByDescending(x => x.ItemValue).ToList();

            // A zero total would make each percentage 0/0, which is NaN for doubles, so every item
            // gets 0 instead; an empty result also takes this path.
            if (!soma.Equals(0))
            {
                foreach (var graphicDataItem in graphicDataItems)
                {
                    cumulativeValue += Convert.ToDouble(graphicDataItem.ItemValue);

                    // Running share in percent, rounded to two places: values 6, 3 and 1 (total
                    // 10) give 60, 90 and 100.
                    graphicDataItem.Accumulated = Math.Round((cumulativeValue * 100) / soma, 2);
                }
            }
            else graphicDataItems.ForEach(x => x.Accumulated = 0);

            graphicData.Data = graphicDataItems;

            return graphicData;
        }

        /// <summary>
        /// Builds a pie series with the same grouping, title and per-group measure as the Pareto
        /// chart. Groups stay in the order GetGroupingBaseParetoXY returns them, and Accumulated is
        /// not set.
        /// </summary>
        public GraphicData GetGraphicDataForPie(GraphicRequest graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsByRequest(searchEvent).ToList();

            // Uses the Pareto grouping, so FilterType 1 to 3 still splits by time bucket and any
            // other value splits by the grouping attribute.
            var groupings = GetGroupingBaseParetoXY(graphicRequest, listEvents).ToList();

            graphicData.Label = graphicRequest.AttributeGroupData.PresentationName + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }

                graphicDataItems.Add(graphicDataItem);
            }

            graphicData.Data = graphicDataItems;

            return graphicData;
        }

        /// <summary>
        /// Builds a time series: events are bucketed under day, week or month labels and each
        /// bucket is valued by the chosen measure. With Overlap set, each bucket also gets child
        /// items, one per distinct value of the attribute named by OverlapContext, valued the same
        /// way. The fetched events are returned next to the series in EventFrames.
        /// </summary>
        public GraphicData GetGraphicDataForEventsTime(GraphicRequestEventsTime graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsByRequest(searchEvent).ToList();

            // Buckets come out in the order their first event appears in the fetched list, since
            // GroupBy keeps first-appearance order.
            var groupings = GetGroupingBaseByTimeMeasure(graphicRequest, listEvents).ToList();

            // The title is the measure description followed by the time-measure description; no
            // grouping attribute is involved.
            graphicData.Label = InformationGraphicsDescription.Description(graphicRequest.InformationGraphic) + " " + TimeMeasureDescription.Description(graphicRequest.timeMeasure);

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                // Stays empty unless Overlap is set, so OverlappedItems ends up as a list rather
                // than null.
                List<GraphicDataItem> childs = new List<GraphicDataItem>();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                if (graphicRequest.Overlap)
                {
                    List<EventFrameAF> events = grouping.ToList();

                    List<AttributeAF> attributes = new List<AttributeAF>();

                    // Collects every attribute named OverlapContext from the bucket's events, so
                    // an event with two such attributes adds both. Each collected attribute is
                    // stamped with its event's ID, which changes the attribute object held by the
                    // event itself.
                    events.ForEach(e =>
                    {
                        e.Attributes.ForEach(a =>
                        {
                            if (a.Name == graphicRequest.OverlapContext)
                            {
                                a.EventFrameId = e.ID;
                                attributes.Add(a);
                            }
                        });
                    });

                    // Attributes are split by their value as text; null values form their own
                    // group with a null key.
                    var attrGroup = attributes
                        .GroupBy(x => x.Value?.ToString());

                    foreach (var attr in attrGroup)
                    {
                        GraphicDataItem child = new GraphicDataItem();

                        // A null or blank value is labelled Vazio.
                        child.ItemLabel = Coalesce(attr.Key?.ToString(), "Vazio");

                        // Events that have an OverlapContext attribute with this value; they feed
                        // the duration and loss measures. A null key matches events whose
                        // attribute value is null.
                        List<EventFrameAF> eventFrameAFs = events.Where(x => x.Attributes.Any(z => z.Name.Equals(graphicRequest.OverlapContext) && z.Value?.ToString() == attr.Key)).ToList();

                        if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                        {
                            // Counts the collected attributes, not the events; this equals the
                            // event count only when each event has one OverlapContext attribute.
                            child.ItemValue = attr.Count();
                        }
                        else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                        {
                            child.ItemValue = Math.Round(eventFrameAFs.Sum(x => x.Duration.TotalHours), 2);
                        }
                        else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                        {

                            List<AttributeAF> lossAttrs = new List<AttributeAF>();

                            string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                            // Unlike the bucket total below, every attribute with the loss name on
                            // each event is summed, not only the first one.
                            eventFrameAFs.ForEach(x =>
                            {
                                lossAttrs.AddRange(x.Attributes.Where(z => z.Name.Equals(lossAttribute)).ToList());
                            });

                            double lossAttr = Math.Round(lossAttrs.Sum(x => { return (x.Value?.ToString()).ParseDouble(); }), 2);

                            child.ItemValue = lossAttr;
                        }

                        childs.Add(child);

                    }
                }

                // The bucket's own value is computed whether or not Overlap is set, from all
                // events in the bucket.
                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }

                graphicDataItem.OverlappedItems = childs;

                graphicDataItems.Add(graphicDataItem);
            }

            graphicData.Data = graphicDataItems;

            // Exposes the unaggregated events together with the series.
            graphicData.EventFrames = listEvents;

            return graphicData;
        }

        /// <summary>
        /// Groups events by a label derived from their start time for the chosen TimeMeasure; any
        /// other TimeMeasure returns an empty list.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBaseByTimeMeasure(GraphicRequestEventsTime request, List<EventFrameAF> listEvents)
        {
            List<IGrouping<string, EventFrameAF>> groupEvents = new List<IGrouping<string, EventFrameAF>>();

            if (request.timeMeasure == TimeMeasure.Daily)
            {
                groupEvents = listEvents.GroupBy(x =>
                {
                    // Daily labels drop the year for the current year, so an event from a past
                    // year is labelled dd/MM/yyyy and one from this year only dd/MM. In .NET
                    // custom formats the slash is replaced by the culture's date separator.
                    if (x.StartTime.Year != DateTime.Now.Year)
                        return x.StartTime.ToString("dd/MM/yyyy");
                    else
                        return x.StartTime.ToString("dd/MM");

                }).ToList();
            }
            else if (request.timeMeasure == TimeMeasure.Weekly)
            {
                groupEvents = listEvents.GroupBy(x =>
                {
                    // Week numbers come from the current culture's calendar, with weeks starting
                    // on Monday and week 1 being the one that holds the first day of the year. The
                    // year shown is the event's calendar year, so a week spanning the new year
                    // falls under two labels.
                    return $"Semana {CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(x.StartTime, CalendarWeekRule.FirstDay, DayOfWeek.Monday)}/{x.StartTime.ToString("yyyy")}";

                }).ToList();
            }
            else if (request.timeMeasure == TimeMeasure.Monthly)
            {
                groupEvents = listEvents.GroupBy(x =>
                {
                    // Monthly labels hold month and year, so the same month of different years
                    // stays apart.
                    return x.StartTime.ToString("MM/yyyy");

                }).ToList();

            }

            return groupEvents;
        }

        /// <summary>
        /// Computes MTBF per calendar slice for maintenance events. Each slice from
        /// GetAllPartInPeriod becomes an item. Its value is the slice length in hours minus the
        /// event downtime clipped to the slice, divided by the number of events touching it, and
        /// the configured goal is attached. EndTime must be set, because its Value is read to build
        /// the slices.
        /// </summary>
        public GraphicData GetGraphicDataForMTBF(GraphicRequestMTBF graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            // Kept as text and parsed for each item below; a value that is not an integer gives a
            // goal of 0.
            string goalMTBF = AFConfig.Config.GetAppSetting("GoalMTBF");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent();

            searchEvent.StartTime = graphicRequest.StartTime.ToLocalTime();

            searchEvent.EndTime = graphicRequest.EndTime?.ToLocalTime();

            searchEvent.AttributeList = graphicRequest.FilterDataAttributes?.ToList();

            // EndTime.Value throws InvalidOperationException when the request has no end time.
            var parts = GetAllPartInPeriod(graphicRequest.StartTime, graphicRequest.EndTime.Value, graphicRequest.timeMeasure);

            // Only maintenance events are fetched, so the downtime and event counts below are
            // maintenance figures.
            List<EventFrameAF> listEvents = _eventFrameService.GetMaintenanceEventsByRequest(searchEvent).ToList();

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            // Asher is appended to the title; a null or empty value becomes an empty suffix.
            var asher = !string.IsNullOrEmpty(graphicRequest.Asher) ? graphicRequest.Asher : "";

            graphicData.Label = "MTBF " + TimeMeasureDescription.Description(graphicRequest.timeMeasure) + " - " + asher;

            var eventGrouping = GetGroupingBaseOverTimeGeneric(graphicRequest, listEvents).ToList();

            foreach (var part in parts)
            {
                GraphicDataItem item = new GraphicDataItem();

                double events = 0;

                double durationTotal = 0;
                double lenght;

                // Each slice starts at midnight of its date and ends at 23:59:59 of the same day;
                // weekly and monthly slices are widened below.
                DateTime partStartTime = new DateTime(part.Item2.Year, part.Item2.Month, part.Item2.Day, 0, 0, 0);
                DateTime partEndTime = new DateTime(part.Item2.Year, part.Item2.Month, part.Item2.Day, 23, 59, 59);
                if (graphicRequest.timeMeasure == TimeMeasure.Weekly)
                {
                    // Weekly slices end at 23:59:59 six days later, covering seven calendar days.
                    partEndTime = partEndTime.AddDays(6);
                }
                else if (graphicRequest.timeMeasure == TimeMeasure.Monthly)
                {
                    // A monthly slice spans as many days as its start month has, counted from its
                    // start day: a slice starting on the 10th of a 30-day month ends at 23:59:59
                    // on the 9th of the next month.
                    int days = DateTime.DaysInMonth(partStartTime.Year, partStartTime.Month);
                    partEndTime = partEndTime.AddDays(days - 1);
                }

                Period partial = new Period(partStartTime, partEndTime);

                item.ItemLabel = part.Item1 != null ? part.Item1 : "Vazio";

                // Every event is tested against every slice, so an event crossing a slice boundary
                // is counted, with its clipped hours, in each slice it touches.
                foreach (var evt in listEvents)
                {
                    if (CheckEventActiveInPeriod(evt, partial))
                    {
                        TimeSpan totalParcial = CalculateDurationEventInDate(evt, partial);

                        durationTotal += totalParcial.TotalHours;

                        events++;
                    }
                }

                // Slice length in hours: 24 for a day and 168 for a week. For months, and for any
                // other measure, it is 24 times the days of the start month, e.g. 720 for a 30-day
                // month.
                if (graphicRequest.timeMeasure == TimeMeasure.Daily)
                {
                    lenght = 24;
                }
                else if (graphicRequest.timeMeasure == TimeMeasure.Weekly)
                {
                    lenght = 168;
                }
                else
                {
                    int month = partStartTime.Month;
                    int year = partStartTime.Year;
                    int days = DateTime.DaysInMonth(year, month);
                    lenght = 24 * days;
                }

                if (events > 0)
                {
                    // MTBF is operating hours per event: a daily slice with two events totalling 4
                    // hours gives (24 - 4) / 2 = 10. Downtime beyond the slice length would make
                    // it negative, so it is held at 0.
                    double mtbf = Math.Round((lenght - durationTotal) / events, 2);
                    if (mtbf < 0)
                    {
                        mtbf = 0;
                    }
                    item.ItemValue = mtbf;
                }
                else
                {
                    // With no events in a slice, MTBF is the whole slice length, e.g. 24 for a
                    // day.
                    item.ItemValue = lenght;
                }

                // The goal is parsed again for each item, so every item of one response gets the
                // same value.
                if (int.TryParse(goalMTBF, out int result))
                {
                    item.Goal = result;
                }
                else
                {
                    item.Goal = 0;
                }

                graphicDataItems.Add(item);
            }

            graphicData.Data = graphicDataItems;

            return graphicData;
        }

        /// <summary>
        /// Computes MTTR per calendar slice: the maintenance downtime clipped to each slice,
        /// divided by the number of events touching it. It uses the same slicing, event test and
        /// goal handling as the MTBF method.
        /// </summary>
        public GraphicData GetGraphicDataForMTTR(GraphicRequestMTTR graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string goalMTTR = AFConfig.Config.GetAppSetting("GoalMTTR");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent();

            searchEvent.StartTime = graphicRequest.StartTime.ToLocalTime();

            searchEvent.EndTime = graphicRequest.EndTime?.ToLocalTime();

            searchEvent.AttributeList = graphicRequest.FilterDataAttributes?.ToList();

            var parts = GetAllPartInPeriod(graphicRequest.StartTime, graphicRequest.EndTime.Value, graphicRequest.timeMeasure);

            List<EventFrameAF> listEvents = _eventFrameService.GetMaintenanceEventsByRequest(searchEvent).ToList();

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            var asher = !string.IsNullOrEmpty(graphicRequest.Asher) ? graphicRequest.Asher : "";

            graphicData.Label = "MTTR " + TimeMeasureDescription.Description(graphicRequest.timeMeasure) + " - " + asher;

            var eventGrouping = GetGroupingBaseOverTimeGeneric(graphicRequest, listEvents).ToList();

            foreach (var part in parts)
            {
                GraphicDataItem item = new GraphicDataItem();

                double events = 0;

                double durationTotal = 0;

                DateTime partStartTime = new DateTime(part.Item2.Year, part.Item2.Month, part.Item2.Day, 0, 0, 0);
                DateTime partEndTime = new DateTime(part.Item2.Year, part.Item2.Month, part.Item2.Day, 23, 59, 59);
                if (graphicRequest.timeMeasure == TimeMeasure.Weekly)
                {
                    partEndTime = partEndTime.AddDays(6);
                }
                else if (graphicRequest.timeMeasure == TimeMeasure.Monthly)
                {
                    int days = DateTime.DaysInMonth(partStartTime.Year, partStartTime.Month);
                    partEndTime = partEndTime.AddDays(days - 1);
                }

                Period partial = new Period(partStartTime, partEndTime);

                item.ItemLabel = part.Item1 != null ? part.Item1 : "Vazio";

                foreach (var evt in listEvents)
                {
                    if (CheckEventActiveInPeriod(evt, partial))
                    {
                        TimeSpan totalParcial = CalculateDurationEventInDate(evt, partial);

                        durationTotal += totalParcial.TotalHours;

                        events++;
                    }
                }

                if (events > 0)
                {
                    // Average repair hours: two events with 3 and 1 clipped hours give 4 / 2 = 2.
                    // A slice without events reports 0.
                    item.ItemValue = Math.Round(durationTotal / events, 2);
                }
                else
                {
                    item.ItemValue = 0;
                }

                // A GoalMTTR setting that is not an integer gives a goal of 0.
                if (int.TryParse(goalMTTR, out int result))
                {
                    item.Goal = result;
                }
                else
                {
                    item.Goal = 0;
                }

                graphicDataItems.Add(item);
            }

            graphicData.Data = graphicDataItems;

            return graphicData;
        }

        /// <summary>
        /// Builds the management panel: events are split into FilterType time buckets, each valued
        /// by its total hours. Every event becomes a child item in one of four categories: no loss,
        /// untreated, planned (discipline Planejamento) or unplanned. Children are then ordered by
        /// start hour.
        /// </summary>
        public GraphicData GetGraphicDataForManagementPanel(GraphicRequest graphicRequest)
        {
            String nameTemplateElementLine = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            String lossAttributeName = AFConfig.Config.GetAppSetting("AttributeNameLoss");
            // Discipline value that marks an event with loss, already treated, as planned;
            // compared against the attribute named by AttributeNameDiscipline.
            String planningDisciplineName = "Planejamento";
            String attrNameDiscipline = AFConfig.Config.GetAppSetting("AttributeNameDiscipline");

            // Times go through the SetDateStart and SetDateEnd extensions rather than ToLocalTime;
            // a null EndTime becomes DateTime.MinValue before SetDateEnd is applied.
            graphicRequest.StartTime = graphicRequest.StartTime.SetDateStart();
            graphicRequest.EndTime = graphicRequest.EndTime.GetValueOrDefault().SetDateEnd();

            GraphicData graphicData = new GraphicData();
            SearchEvent searchEvent = new SearchEvent
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            // Sorted by start time, so groups and the events inside them come out in time order.
            var listEvents = _eventFrameService.GetEventsByRequest(searchEvent).OrderBy(x => x.StartTime).ToList();
            graphicData.Label = "Painel de Gestão";
            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();
            // Replaces the caller's grouping attribute with one named by the
            // NameTemplateElementLine setting, and the request keeps it after the call.
            // GetGroupingBase reads only FilterType and the ungrouping fields.
            graphicRequest.AttributeGroupData = new AttributeAF
            {
                Name = nameTemplateElementLine
            };
            // A FilterType other than 1, 2 or 3 yields no groups and so an empty Data list.
            foreach (var grouping in GetGroupingBase(graphicRequest, listEvents))
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem
                {
                    OverlappedItems = new List<GraphicDataItem>()
                };

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                //calculando a perda total da linha
                double duration = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);

                List<EventFrameAF> lstNoLoss = new List<EventFrameAF>();
                List<EventFrameAF> lstNoDiscipline = new List<EventFrameAF>();
                List<EventFrameAF> lstByDisciplines = new List<EventFrameAF>();
                List<EventFrameAF> lstNotTreated = new List<EventFrameAF>();
                // The checks run in a fixed order and each event lands in exactly one list. An
                // event with zero loss counts as no loss even if it is untreated or has the
                // planning discipline. Only events with loss reach the status check, and only
                // treated ones reach the discipline check.
                foreach (
                    var evt in grouping.ToList()
                       .OrderBy(x => x.StartTime))
                {
                    // The loss is read from the first attribute named by AttributeNameLoss, with
                    // "0" passed to Coalesce as the fallback when that attribute is missing or its
                    // value is null.
                    if (
                        StringExtensions.ParseDouble(
                            StringExtensions.Coalesce(
                                evt.Attributes.FirstOrDefault(x => x.Name == lossAttributeName)?.Value
                                   ?.ToString(), "0")) == 0)
                    {
                        lstNoLoss.Add(evt);
                        continue;
                    }

                    if (evt.StatusEvent == Enum.Enums.EnumStatusEvent.NaoTratado)
                    {
                        lstNotTreated.Add(evt);
                        continue;
                    }

                    // Planned means some attribute named by AttributeNameDiscipline holds
                    // Planejamento; every other treated event with loss counts as unplanned.
                    if (evt.Attributes.Any(x =>
                        x.Value?.ToString()
                            .Coalesce("") == planningDisciplineName && x.Name == attrNameDiscipline))
                    {
                        lstByDisciplines.Add(evt);
                        continue;
                    }

                    lstNoDiscipline.Add(evt);
                }

                // Each child carries the whole event as its ItemValue and its StartHour as
                // OrderFactor for the sort below.
                graphicDataItem.OverlappedItems.AddRange(lstNoLoss.Select(x =>
                    new GraphicDataItem
                    {
                        ItemLabel = "Sem Perda",
                        ItemValue = x,
                        OrderFactor = x.StartHour
                    }));
                graphicDataItem.OverlappedItems.AddRange(lstNoDiscipline.Select(x =>
                    new GraphicDataItem
                    {
                        ItemLabel = "Perda não Planejada",
                        ItemValue = x,
                        OrderFactor = x.StartHour
                    }));
                graphicDataItem.OverlappedItems.AddRange(lstByDisciplines.Select(x =>
                    new GraphicDataItem
                    {
                        ItemLabel = "Perda Planejada",
                        ItemValue = x,
                        OrderFactor = x.StartHour
                    }));

                graphicDataItem.OverlappedItems.AddRange(lstNotTreated.Select(x =>
                    new GraphicDataItem
                    {
                        ItemLabel = "Eventos não tratados",
                        ItemValue = x,
                        OrderFactor = x.StartHour
                    }));
                // OrderBy is stable, so children with equal start hours keep the order in which
                // their categories were added: no loss, unplanned, planned, untreated.
                graphicDataItem.OverlappedItems = graphicDataItem.OverlappedItems.OrderBy(x => x.OrderFactor).ToList();

                // The bucket value is the summed hours of all its events, rounded to two places,
                // whatever their category.
                graphicDataItem.ItemValue = duration;

                // Any bucket whose label contains 1970, such as a year key 1970 or a month key
                // 01/1970, is left out of the panel.
                if (!graphicDataItem.ItemLabel.Contains("1970"))
                {
                    graphicDataItems.Add(graphicDataItem);
                }
            }
            // Data receives a new list holding the same items.
            var lstGraphicData = new List<GraphicDataItem>();
            lstGraphicData.AddRange(graphicDataItems);
            graphicData.Data = lstGraphicData;

            return graphicData;
        }

        /// <summary>
        /// Groups events by start-time bucket: FilterType 1 by year, 2 by MM/yyyy, 3 by dd/MM/yyyy;
        /// any other value gives an empty list. Sorting by start first makes the groups come out in
        /// time order, since GroupBy keeps first-appearance order. With Ungroup set, the groups
        /// pass through RegroupEvents.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBase(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            List<IGrouping<string, EventFrameAF>> groupEvents = new List<IGrouping<string, EventFrameAF>>();

            if (request.FilterType == 1)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.Year.ToString(); }).ToList();
            }
            else if (request.FilterType == 2)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.ToString("MM/yyyy"); }).ToList();
            }
            else if (request.FilterType == 3)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.ToString("dd/MM/yyyy"); }).ToList();
            }

            if (request.Ungroup)
            {
                groupEvents = RegroupEvents(request, groupEvents);
            }

            return groupEvents;
        }

        /// <summary>
        /// Uses the same time buckets as GetGroupingBase, but any other FilterType groups by the
        /// value of each event's first attribute whose name matches AttributeGroupData. That branch
        /// is not sorted by time.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBaseParetoXY(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            AttributeAF attribute = request.AttributeGroupData;

            List<IGrouping<string, EventFrameAF>> groupEvents = new List<IGrouping<string, EventFrameAF>>();

            if (request.FilterType == 1)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.Year.ToString(); }).ToList();
            }
            else if (request.FilterType == 2)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.ToString("MM/yyyy"); }).ToList();
            }
            else if (request.FilterType == 3)
            {
                groupEvents = listEvents.OrderBy(y => y.StartTime).GroupBy(x => { return x.StartTime.ToString("dd/MM/yyyy"); }).ToList();
            } 
            else
            {
                // First throws InvalidOperationException for an event without the grouping
                // attribute; a null value gives a null key, which callers show as Vazio.
                groupEvents = listEvents.GroupBy(x => { return x.Attributes.Where(y => y.Name == attribute.Name).First().Value?.ToString(); }).ToList();
            }

            if (request.Ungroup)
            {
                groupEvents = RegroupEvents(request, groupEvents);
            }

            return groupEvents;
        }

        /// <summary>
        /// Groups events by the value of their first attribute named Linha, then optionally
        /// regroups; an event without that attribute makes First throw.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingLine(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            List<IGrouping<string, EventFrameAF>> groupEvents = listEvents.GroupBy(x => { return x.Attributes.Where(y => y.Name == "Linha").First().Value?.ToString(); }).ToList();

            if (request.Ungroup)
            {
                groupEvents = RegroupEvents(request, groupEvents);
            }

            return groupEvents;
        }

        /// <summary>
        /// Groups only by the value of the grouping attribute, whatever FilterType says, then
        /// optionally regroups.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBasePie(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            AttributeAF attribute = request.AttributeGroupData;

            List<IGrouping<string, EventFrameAF>> groupEvents = listEvents.GroupBy(x => { return x.Attributes.Where(y => y.Name == attribute.Name).First().Value?.ToString(); }).ToList();

            if (request.Ungroup)
            {
                groupEvents = RegroupEvents(request, groupEvents);
            }

            return groupEvents;
        }

        /// <summary>
        /// Keeps the UngroupingAmount largest groups by event count and merges all the others into
        /// one group named Outros. Example: counts A 10, B 7, C 3 and D 1 with an amount of 2 give
        /// A (10), B (7) and Outros (4). The label is written into each event's GroupingFactor, so
        /// the events keep it after the call.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> RegroupEvents(GraphicRequest request, List<IGrouping<string, EventFrameAF>> groupEvents)
        {
            List<EventFrameAF> listEvents = new List<EventFrameAF>();

            // Sorted by size; OrderByDescending is stable, so groups of equal size keep their
            // incoming order when the cut falls between them.
            groupEvents = groupEvents.OrderByDescending(x => x.Count()).ToList();

            int i = 1;

            foreach (var grouping in groupEvents)
            {
                // Null, empty and whitespace keys all become Vazio, so those groups end up merged
                // into one when the events are regrouped below.
                string groupingFactor = string.IsNullOrWhiteSpace(grouping?.Key) ? "Vazio" : grouping?.Key;
                var child = grouping.ToList();

                // An amount of 0 or less sends every group to Outros.
                if (i > request.UngroupingAmount)
                {
                    groupingFactor = "Outros";
                }

                child.ForEach(x => x.GroupingFactor = groupingFactor);

                listEvents.AddRange(child);

                i++;
            }

            // Regrouping by the written label merges the tail groups, and a kept group already
            // named Outros would merge with them too. The result keeps size order, with Outros
            // after the kept groups.
            List<IGrouping<string, EventFrameAF>> newGroupEvents = listEvents.GroupBy(x => x.GroupingFactor).ToList();

            return newGroupEvents;
        }

        /// <summary>
        /// Computes the per-day figures of GetGroupingBaseOverTime and groups the day entries under
        /// the same daily, weekly or monthly labels as GetGroupingBaseByTimeMeasure; any other
        /// TimeMeasure gives an empty list.
        /// </summary>
        public List<IGrouping<string, KeyValuePair<DateTime, GroupEvent>>> GetGroupingBaseOverTimeGeneric(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            Dictionary<DateTime, GroupEvent> groupData = GetGroupingBaseOverTime(request, listEvents);

            List<IGrouping<string, KeyValuePair<DateTime, GroupEvent>>> groupEvents = new List<IGrouping<string, KeyValuePair<DateTime, GroupEvent>>>();

            if (request.timeMeasure == TimeMeasure.Daily)
            {
                groupEvents = groupData.GroupBy(x =>
                {
                    if (x.Key.Year != DateTime.Now.Year)
                        return x.Key.ToString("dd/MM/yyyy");
                    else
                        return x.Key.ToString("dd/MM");

                }).ToList();
            }
            else if (request.timeMeasure == TimeMeasure.Weekly)
            {
                groupEvents = groupData.GroupBy(x =>
                {
                    return $"Semana {CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(x.Key, CalendarWeekRule.FirstDay, DayOfWeek.Monday)}/{x.Key.ToString("yyyy")}";

                }).ToList();
            }
            else if (request.timeMeasure == TimeMeasure.Monthly)
            {
                groupEvents = groupData.GroupBy(x =>
                {
                    return x.Key.ToString("MM/yyyy");

                }).ToList();
            }

            return groupEvents;
        }

        /// <summary>
        /// Builds one GroupEvent per calendar day from the request start to its end date. Each
        /// holds the number of events starting that day, how many of them have Segmento set to
        /// Manutenção, and the downtime hours falling on the day, capped at 24. Days before the
        /// start are created only so earlier events can spread hours forward, and are removed at
        /// the end. Two flags carry state from day to day.
        /// </summary>
        public Dictionary<DateTime, GroupEvent> GetGroupingBaseOverTime(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            Dictionary<DateTime, GroupEvent> groupData = new Dictionary<DateTime, GroupEvent>();

            var startTime = request.StartTime;

            // Once set, add makes every later day of the walk count as fully down, with 24 hours
            // and zero events; nothing resets it.
            bool add = false;
            // Holds the maintenance check of the last event examined; it also decides whether a
            // fully down day gets 24 maintenance hours.
            bool addM = false;

            List<DateTime> listDates = new List<DateTime>();

            // Start dates of events that began before the requested start are added first, one
            // entry per such event.
            if (listEvents.Any(x=> x.StartTime.Date < startTime.Date))
            {
                listDates.AddRange(listEvents.Where(x => x.StartTime.Date < startTime.Date).Select(z => z.StartTime.Date).ToList());
            }

            List<DateTime> listDatesSelected = new List<DateTime>();
            // Walks by whole days from the start to the end date, storing midnight values: a start
            // at 14:00 on day 1 and an end on day 3 give days 1, 2 and 3. A null EndTime becomes
            // DateTime.MinValue, so no requested day is added.
            DateTime item = startTime;
            DateTime lastDate = request.EndTime.GetValueOrDefault();
            while (item.Date <= lastDate.Date)
            {
                listDatesSelected.Add(new DateTime(item.Year, item.Month, item.Day));
                item = item.AddDays(1);
            }
            listDates.AddRange(listDatesSelected);

            //criando grupos
            foreach (var date in listDates)
            {
                // Several earlier events can share a start date, and Dictionary.Add throws on a
                // repeated key, so dates already present are skipped.
                if (!groupData.Any(x => x.Key == date))
                    groupData.Add(date, new GroupEvent());
            }

            //checando se existe algum evento que começou menor que o filtro sem estar fechado e que não termina dentro das datas filtradas ou seja, um evento que começou no dia 20 de fevereiro e seguiu até o dia 22 de marco
            if (listEvents.Any(x => x.StartTime.Date < startTime.Date && !x.EndTime.HasValue))
            {
                // An event from before the start that is still open makes every day of the walk
                // count as fully down from the first one onwards.
                add = true;
            }

            foreach (var date in listDates)
            {
                // Only events starting on this day are processed here, though their hours may also
                // be written into later days.
                List<EventFrameAF> eventsGroup = listEvents.Where(x => x.StartTime.Date == date.Date).ToList();

                // Maintenance events are those with an attribute Segmento whose value is
                // Manutenção.
                groupData[date].NumEventsMaintenance = eventsGroup.Where(x => x.Attributes.Any(z => z.Name == "Segmento" && z.Value?.ToString() == "Manutenção")).Count();

                groupData[date].NumEvents = eventsGroup.Count;

                if (add)
                {
                    // Under add the day gets 24 hours and its counts are zeroed, overriding the
                    // counts just computed; the events starting that day are not walked.
                    groupData[date].Duration = 24;
                    groupData[date].NumEvents = 0;
                    groupData[date].NumEventsMaintenance = 0;

                    if (addM)
                    {
                        groupData[date].DurationMaintenance = 24;
                    }
                }
                else
                {
                    foreach (EventFrameAF evs in eventsGroup)
                    {
                        // addM is overwritten for each event and keeps its last value after the
                        // loop, which is what the add branch of later days reads.
                        addM = evs.Attributes.Any(z => z.Name == "Segmento" && z.Value?.ToString() == "Manutenção");
                        // For an open event that started before today, the hours from its start to
                        // 23:59:59 of this day are added. add is then set, so every later day
                        // counts as fully down.
                        if (evs.EndTime == null && evs.StartTime.Date != DateTime.Now.Date)
                        {
                            DateTime finisLocalDay = new DateTime(date.Date.Year, date.Date.Month, date.Date.Day, 23, 59, 59);
                            groupData[date].Duration += (finisLocalDay - evs.StartTime).TotalHours;

                            groupData[date].Duration = Math.Round(groupData[date].Duration, 2);

                            if (addM)
                            {
                                groupData[date].DurationMaintenance += (finisLocalDay - evs.StartTime).TotalHours;
                                groupData[date].DurationMaintenance = Math.Round(groupData[date].DurationMaintenance, 2);
                            }

                            add = true;
                            continue;
                        }
                        else if (evs.EndTime == null && evs.StartTime.Date == DateTime.Now.Date)
                        {
                            // For an open event that started today, its Duration is added to the
                            // total. The maintenance total instead gets the span from its start to
                            // this day's date at the current time of day.
                            DateTime eventAfterFilterSelected = new DateTime(date.Date.Year, date.Date.Month, date.Date.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                            groupData[date].Duration += evs.Duration.TotalHours;

                            groupData[date].Duration = Math.Round(groupData[date].Duration, 2);

                            if (addM)
                            {
                                groupData[date].DurationMaintenance += (eventAfterFilterSelected - evs.StartTime).TotalHours;
                                groupData[date].DurationMaintenance = Math.Round(groupData[date].DurationMaintenance, 2);
                            }

                            continue;
                        }
                        else if (evs.EndTime.Value.Date == date.Date)
                        {
                            // An event that closed on its start day gives its whole Duration to
                            // this day.
                            groupData[date].Duration += evs.Duration.TotalHours;

                            groupData[date].Duration = Math.Round(groupData[date].Duration, 2);

                            if (addM)
                            {
                                groupData[date].DurationMaintenance += evs.Duration.TotalHours;
                                groupData[date].DurationMaintenance = Math.Round(groupData[date].DurationMaintenance, 2);
                            }
                        }
                        //aqui eventos que começaram em edatas do bloco de números de eventos do grupo e o que terminam em datas fora do bloco
                        else
                        {

                            // An event ending on a later day has its hours spread day by day.
                            // Example: start on day 1 at 10:00 and end on day 3 at 08:00 give
                            // about 14 hours to day 1, about 24 to day 2 and 8 to day 3.
                            bool stop = false;
                            // Whole days between start and end, truncated: 22:00 to 02:00 the next
                            // day gives 0. Only the first pass then runs, and the next-day check
                            // below assigns the 2 hours after midnight.
                            var totalDiasParaSomarValores = (int)(evs.EndTime.Value - evs.StartTime).TotalDays;
                            for (int x = 0; x <= totalDiasParaSomarValores; x++)
                            {
                                DateTime dtAtual;
                                if (x == 0)
                                {
                                    // The first pass starts at the event's real start time; later
                                    // passes start at midnight of each following day.
                                    dtAtual = evs.StartTime.AddDays(x);
                                }
                                else
                                {
                                    dtAtual = evs.StartTime.Date.AddDays(x);
                                }

                                // Hours up to 23:59:59 of that day, so a full day counts one
                                // second short of 24.
                                double durationToAttr = (new DateTime(dtAtual.Year, dtAtual.Month, dtAtual.Day, 23, 59, 59) - dtAtual).TotalHours;

                                if (!stop)
                                {
                                    // Days missing from the dictionary are skipped, and so are
                                    // their next-day checks.
                                    if (groupData.ContainsKey(dtAtual.Date))
                                    {
                                        groupData[dtAtual.Date].Duration += durationToAttr;

                                        groupData[dtAtual.Date].Duration = Math.Round(groupData[dtAtual.Date].Duration, 2);

                                        if (addM)
                                        {
                                            groupData[dtAtual.Date].DurationMaintenance += durationToAttr;
                                            groupData[dtAtual.Date].DurationMaintenance = Math.Round(groupData[dtAtual.Date].DurationMaintenance, 2);
                                        }

                                        var newDate = dtAtual.AddDays(1);

                                        DateTime firstTimeInNewDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0);

                                        // When the next day is the end day and exists in the
                                        // dictionary, it gets the hours from midnight to the end
                                        // time, and stop ends the spreading.
                                        if (firstTimeInNewDate.Date == evs.EndTime.Value.Date && groupData.ContainsKey(firstTimeInNewDate))
                                        {
                                            DateTime endDateEvent = evs.EndTime.Value;

                                            stop = true;

                                            var duratonCurrentDate = (endDateEvent - firstTimeInNewDate).TotalHours;

                                            groupData[firstTimeInNewDate].Duration += duratonCurrentDate;

                                            groupData[firstTimeInNewDate].Duration = Math.Round(groupData[firstTimeInNewDate].Duration, 2);

                                            if (addM)
                                            {
                                                groupData[firstTimeInNewDate].DurationMaintenance += duratonCurrentDate;
                                                groupData[firstTimeInNewDate].DurationMaintenance = Math.Round(groupData[firstTimeInNewDate].DurationMaintenance, 2);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each day's totals are capped at 24 hours once its own events have been
                // processed.
                if (groupData[date].Duration > 24)
                    groupData[date].Duration = 24;

                if (groupData[date].DurationMaintenance > 24)
                    groupData[date].DurationMaintenance = 24;
            }

            // Days before the requested start are dropped; they were needed only to walk events
            // that began earlier.
            var lstToRemove = groupData.Where(x => x.Key < startTime.Date).Select(x => x.Key).ToList();

            if (lstToRemove.Count > 0)
            {
                lstToRemove.ForEach(x => { groupData.Remove(x); });
            }

            return groupData;
        }

        /// <summary>
        /// Splits the period into consecutive slices, each a label and its start time. It steps
        /// from startTime by one slice length while the slice start is not after endTime, so the
        /// last slice may run past endTime. Labels use the same formats as
        /// GetGroupingBaseByTimeMeasure.
        /// </summary>
        private List<Tuple<string, DateTime>> GetAllPartInPeriod(DateTime startTime, DateTime endTime, TimeMeasure timeMeasure)
        {
            TimeSpan delta = TimeSpan.Zero;
            DateTime currentDate = startTime;
            List<Tuple<string, DateTime>> dates = new List<Tuple<string, DateTime>>();

            while (currentDate <= endTime)
            {
                var part = "";

                switch (timeMeasure)
                {
                    case TimeMeasure.Daily:
                        delta = TimeSpan.FromHours(24);

                        // As in the daily grouping, the year is shown only for dates outside the
                        // current year.
                        if (currentDate.Year != DateTime.Now.Year)
                            part = currentDate.ToString("dd/MM/yyyy");
                        else
                            part = currentDate.ToString("dd/MM");

                        break;
                    case TimeMeasure.Weekly:
                        // Weeks step by 168 hours from the start time, not from a Monday, so each
                        // label names the week that holds the slice start.
                        delta = TimeSpan.FromHours(168);

                        part = $"Semana {CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(currentDate, CalendarWeekRule.FirstDay, DayOfWeek.Monday)}/{currentDate.ToString("yyyy")}";

                        break;
                    case TimeMeasure.Monthly:
                        int month = currentDate.Month;
                        int days = DateTime.DaysInMonth(currentDate.Year, month);

                        // Steps by the length of the current month. A start on the 1st stays on
                        // the 1st. A start on the 31st of a 31-day month followed by a 28-day
                        // month lands on the 3rd of the month after the short one.
                        delta = TimeSpan.FromHours(24 * days);
                        part = currentDate.ToString("MM/yyyy");

                        break;
                    default:
                        break;
                }

                dates.Add(new Tuple<string, DateTime>(part, currentDate));
                // The step keeps the time of day of startTime in every slice start.
                currentDate = currentDate.AddHours(delta.TotalHours);
            }

            return dates;
        }

        /// <summary>
        /// Returns the event's Duration in fractional hours: 90 minutes gives 1.5.
        /// </summary>
        public double GetDurationEvent(EventFrameAF eventFrame)
        {
            return eventFrame.Duration.TotalHours;
        }

        /// <summary>
        /// True when the event began before the period and ends after its start, or when it begins
        /// within the period, both ends included. With a null EndTime the first comparison is
        /// false, so an open event counts only if it starts inside the period.
        /// </summary>
        public bool CheckEventActiveInPeriod(EventFrameAF evt, Period period)
        {
            if (evt.EndTime > period.StartTime && evt.StartTime < period.StartTime)
            {
                return true;
            }
            else if (evt.StartTime >= period.StartTime && evt.StartTime <= period.EndTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hours of the event inside the period. Start at or before the period and end before its
        /// end gives end minus period start. Covering the whole period gives the period length.
        /// Start inside and end at or after its end gives period end minus start. Otherwise,
        /// including a null EndTime, the event's Duration is used. A day slice and an event from
        /// 22:00 to 02:00 next day yield about 2 hours.
        /// </summary>
        public TimeSpan CalculateDurationEventInDate(EventFrameAF evt, Period period)
        {
            TimeSpan total;

            if (evt.StartTime <= period.StartTime && evt.EndTime < period.EndTime)
            {
                total = evt.EndTime.Value - period.StartTime;
            }
            else if (evt.StartTime <= period.StartTime && evt.EndTime >= period.EndTime)
            {
                total = period.EndTime - period.StartTime;
            }
            else if (evt.StartTime >= period.StartTime && evt.EndTime >= period.EndTime)
            {
                total = period.EndTime - evt.StartTime;
            }
            else
            {
                total = evt.Duration;
            }

            return total;
        }

        /// <summary>
        /// Returns the fallback when the value is null, empty or whitespace; otherwise returns the
        /// value unchanged.
        /// </summary>
        private string Coalesce(string value, string valueToReturn)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return valueToReturn;
            }

            return value;
        }

        /// <summary>
        /// Builds the same default view as GetGraphicSearchForView from the same three settings:
        /// seven days back to now, category-filtered attribute lists, and the configured order
        /// applied to the filter list.
        /// </summary>
        public GraphicSearchView GetGraphicSearchForViewAir()
        {
            GraphicSearchView graphicSearchView = new GraphicSearchView();

            string categoryAttributeAvailableFilterGraphics = AFConfig.Config.GetAppSetting("CategoryAttributeAvailableFilterGraphics");

            string categoryAttributeAvailableGroupingGraphics = AFConfig.Config.GetAppSetting("CategoryAttributeAvailableGroupingGraphics");

            IEnumerable<AttributeAF> templatesAttributes = _attributeService.GetAttributesFromTemplatesAvailable().Distinct();

            graphicSearchView.StartTime = DateTime.Now.AddDays(-7);

            graphicSearchView.EndTime = DateTime.Now;

            graphicSearchView.FilterDataAttributes = templatesAttributes.Where(x => x.CategoriesString.Contains(categoryAttributeAvailableFilterGraphics)).OrderBy(x => x.Name);

            graphicSearchView.AttributesAvailableToGroup = templatesAttributes.Where(x => x.CategoriesString.Contains(categoryAttributeAvailableGroupingGraphics)).OrderBy(x => x.Name);

            string orderAttributesValue = AFConfig.Config.GetAppSetting("OrderAttributesGraphics");

            List<string> ordenationAttributes = orderAttributesValue.Split(',').ToList<string>();

            graphicSearchView.FilterDataAttributes = _attributeService.OrderByNameList(graphicSearchView.FilterDataAttributes.Distinct().ToList() , ordenationAttributes);

            return graphicSearchView;
        }
        /// <summary>
        /// Returns the three air-loss charts in a fixed order: bucket totals, bucket totals broken
        /// down by line, and the attribute-grouped pie broken down by line. The same request object
        /// goes to all three, and each assigns its StartTime and EndTime from ToLocalTime before
        /// searching, so later calls start from the times earlier ones wrote.
        /// </summary>
        public List<GraphicData> GetGraphicDataForAir(GraphicRequest graphicRequest)
        {
            List<GraphicData> listGraphData = new List<GraphicData>();

            listGraphData.Add(GetGraphicDataForAirLoss(graphicRequest));

            listGraphData.Add(GetGraphicDataForAirLine(graphicRequest));

            listGraphData.Add(GetGraphicDataForAirLinePie(graphicRequest));

            return listGraphData;
        }
        /// <summary>
        /// Air-loss chart by time bucket: events from the air-loss query are grouped by
        /// GetGroupingBase and each group is valued by the chosen measure.
        /// </summary>
        public GraphicData GetGraphicDataForAirLoss(GraphicRequest graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            // Air-loss events come from their own query on the event-frame service.
            List<EventFrameAF> listEvents = _eventFrameService.GetEventsAirLossByRequest(searchEvent).ToList();

            List<IGrouping<string, EventFrameAF>> groupings = GetGroupingBase(graphicRequest, listEvents).ToList();

            // With a single group, the title uses that group's key, such as the one year or month
            // shown; otherwise it uses the grouping attribute's name, and only then is
            // AttributeGroupData read.
            if (groupings.Count == 1)
            {
                 graphicData.Label = groupings[0].Key + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);
            }
            else
            {
                graphicData.Label = graphicRequest.AttributeGroupData.PresentationName + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);
            }

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }
                graphicDataItems.Add(graphicDataItem);
            }

            graphicData.Data = graphicDataItems;

            return graphicData;

        }

        /// <summary>
        /// Same bucket totals as the air-loss chart, with each bucket broken down into children by
        /// the value of its events' Linha attribute.
        /// </summary>
        public GraphicData GetGraphicDataForAirLine(GraphicRequest graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();

            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsAirLossByRequest(searchEvent).ToList();

            List<IGrouping<string, EventFrameAF>> groupings = GetGroupingBase(graphicRequest, listEvents).ToList();

            // In the single-group case, FilterDataAttributes must be present, since a null
            // AttributeList makes Where throw. Without an Área filter, the title is only the x
            // Linha suffix.
            if (groupings.Count == 1)
            {
                // With a single group, the title comes from the "Área" filter value.
                graphicData.Label = searchEvent.AttributeList.Where(a=>a.Name.Equals("Área")).FirstOrDefault()?.Value?.ToString() + " x Linha";
            }
            else
            {
                graphicData.Label = graphicRequest.AttributeGroupData.PresentationName + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);
            }

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }
                // Each bucket's events are split by line with GetGroupingLine, which also applies
                // Ungroup, so the top-N cut is repeated inside every bucket with the same measure
                // as the parent.
                graphicDataItem.OverlappedItems = new List<GraphicDataItem>();

                // Desdobramento de Área -> Linha
                var subGroupings = GetGroupingLine(graphicRequest, grouping.ToList()).ToList();

                foreach (var subGroup in subGroupings)
                {
                    GraphicDataItem subGraphicDataItem = new GraphicDataItem();
                    subGraphicDataItem.ItemLabel = subGroup.Key != null ? subGroup.Key.ToString() : "Vazio";

                    if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                    {
                        subGraphicDataItem.ItemValue = subGroup.Count();
                    }
                    else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                    {
                        subGraphicDataItem.ItemValue = Math.Round(subGroup.Sum(x => x.Duration.TotalHours), 2);
                    }
                    else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                    {
                        string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                        double lossItem = Math.Round(subGroup.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                        subGraphicDataItem.ItemValue = lossItem;
                    }
                    
                    graphicDataItem.OverlappedItems.Add(subGraphicDataItem);
                }



                graphicDataItems.Add(graphicDataItem);

                // Data is assigned inside the loop, so when there are no groups this method never
                // sets it.
                graphicData.Data = graphicDataItems;

            }

            return graphicData;
        }

        /// <summary>
        /// Groups events by the value of their first attribute, whatever its name, then optionally
        /// regroups; an event with no attributes makes First throw.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBaseLine(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            List<IGrouping<string, EventFrameAF>> groupEvents = listEvents.GroupBy(x => { return x.Attributes.First().Value?.ToString(); }).ToList();

            if (request.Ungroup)
            {
                groupEvents = RegroupEvents(request, groupEvents);
            }

            return groupEvents;
        }

        /// <summary>
        /// Air-loss pie: groups events by the grouping attribute value through GetGroupingBasePie,
        /// values each group, and breaks each group down by line as the line chart does.
        /// </summary>
        public GraphicData GetGraphicDataForAirLinePie(GraphicRequest graphicRequest)
        {
            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            string lossM3Attribute = AFConfig.Config.GetAppSetting("AttributeNameLossM3");

            GraphicData graphicData = new GraphicData();
            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsAirLossByRequest(searchEvent).ToList();
            // FilterType plays no part here; only AttributeGroupData selects the groups.
            List<IGrouping<string, EventFrameAF>> groupings = GetGroupingBasePie(graphicRequest, listEvents).ToList();

            // Same title rule as the line chart, including the need for non-null
            // FilterDataAttributes when only one group exists.
            if (groupings.Count == 1)
            {
                graphicData.Label = searchEvent.AttributeList.Where(a => a.Name.Equals("Área")).FirstOrDefault()?.Value?.ToString() + " x Linha";
            }
            else
            {
                graphicData.Label = graphicRequest.AttributeGroupData.PresentationName + " x " + InformationGraphicsDescription.Description(graphicRequest.InformationGraphic);
            }
            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();

            foreach (var grouping in groupings)
            {
                GraphicDataItem graphicDataItem = new GraphicDataItem();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                {
                    graphicDataItem.ItemValue = grouping.Count();
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                {
                    graphicDataItem.ItemValue = Math.Round(grouping.Sum(x => x.Duration.TotalHours), 2);
                }
                else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                {
                    string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                    double lossItem = Math.Round(grouping.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                    graphicDataItem.ItemValue = lossItem;
                }

                graphicDataItem.OverlappedItems = new List<GraphicDataItem>();

                // Desdobramento de Área -> Linha
                var subGroupings = GetGroupingLine(graphicRequest, grouping.ToList()).ToList();

                foreach (var subGroup in subGroupings)
                {
                    GraphicDataItem subGraphicDataItem = new GraphicDataItem();
                    subGraphicDataItem.ItemLabel = subGroup.Key != null ? subGroup.Key.ToString() : "Vazio";

                    if (graphicRequest.InformationGraphic == InformationGraphics.Amount)
                    {
                        subGraphicDataItem.ItemValue = subGroup.Count();
                    }
                    else if (graphicRequest.InformationGraphic == InformationGraphics.Duration)
                    {
                        subGraphicDataItem.ItemValue = Math.Round(subGroup.Sum(x => x.Duration.TotalHours), 2);
                    }
                    else if (graphicRequest.InformationGraphic == InformationGraphics.LossT || graphicRequest.InformationGraphic == InformationGraphics.LossM)
                    {
                        string lossAttribute = (graphicRequest.InformationGraphic == InformationGraphics.LossT) ? lossTAttribute : lossM3Attribute;

                        double lossItem = Math.Round(subGroup.Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossAttribute))).Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);

                        subGraphicDataItem.ItemValue = lossItem;
                    }

                    graphicDataItem.OverlappedItems.Add(subGraphicDataItem);
                }

                graphicDataItems.Add(graphicDataItem);

                // As in the line chart, Data stays unassigned when there are no groups.
                graphicData.Data = graphicDataItems;

            }

            return graphicData;
        }

        /// <summary>
        /// For each group of scheduled planned-stop events, compares the summed LossT loss of its
        /// events with the planned tonnage of scheduled stops for the same area and line in the
        /// window. The parent item holds the event loss; its one child holds the scheduled total
        /// under the same label.
        /// </summary>
        public GraphicData GetGraphicScheduledPlannedStop(GraphicRequest graphicRequest)
        {
            GraphicData graphicData = new GraphicData();

            graphicRequest.StartTime = graphicRequest.StartTime.ToLocalTime();

            graphicRequest.EndTime = graphicRequest.EndTime?.ToLocalTime();

            // Only the LossT measure is used here, whatever InformationGraphic asks for.
            string lossTAttribute = AFConfig.Config.GetAppSetting("AttributeNameLossT");

            SearchEvent searchEvent = new SearchEvent()
            {
                StartTime = graphicRequest.StartTime,
                EndTime = graphicRequest.EndTime,
                AttributeList = graphicRequest.FilterDataAttributes?.ToList()
            };

            List<EventFrameAF> listEvents = _eventFrameService.GetEventsScheduledPlannedStopByRequest(searchEvent).ToList();

            // Groups by the grouping attribute value with no regrouping; an event without that
            // attribute makes First throw.
            var groupings = GetGroupingBaseAir(graphicRequest, listEvents).ToList();

            // Stops dated within the window, both ends included; when EndTime is null the upper
            // comparison is false, so no stop passes.
            var scheduledStops = _scheduledStopService
                                    .FindAll()
                                    .Where(s => s.Date >= graphicRequest.StartTime && s.Date <= graphicRequest.EndTime);

            List<GraphicDataItem> graphicDataItems = new List<GraphicDataItem>();
            foreach (var grouping in groupings)
            {
                // GroupBy never yields an empty group, so the first event always exists; its ID is
                // used to reload the full AF event frame, from which the area and line identifiers
                // are read.
                var eventAF = _eventFrameService.GetAFEventFrameById(grouping.FirstOrDefault().ID);
                // The area id is the value at index 0 of the values read from the Attributes of
                // the event attribute named Área.
                object idArea = eventAF.Attributes.GetValue().Find(a => a.Attribute.Name.Equals("Área")).Attribute.Attributes.GetValue()[0].Value;
                // The line id is read the same way, from the attribute named Linha.
                object idLinha = eventAF.Attributes.GetValue().Find(a => a.Attribute.Name.Equals("Linha")).Attribute.Attributes.GetValue()[0].Value;

                GraphicDataItem graphicDataItem = new GraphicDataItem();
                GraphicDataItem subGraphicDataItem = new GraphicDataItem();

                graphicDataItem.ItemLabel = grouping.Key != null ? grouping.Key.ToString() : "Vazio";

                // Event loss for the group: the value of the first LossT attribute of each event,
                // summed and rounded to two places.
                double lossItem = Math.Round(
                    grouping
                    .Select(x => x.Attributes.FirstOrDefault(z => z.Name.Equals(lossTAttribute)))
                    .Sum(x => (x?.Value?.ToString()).ParseDouble()), 2);
                graphicDataItem.ItemValue = lossItem;
                graphicDataItem.OverlappedItems = new List<GraphicDataItem>();

                subGraphicDataItem.ItemLabel = grouping.Key;
                // Planned tonnage of the stops whose area and line match both ids, compared
                // through Equals with the values read above.
                subGraphicDataItem.ItemValue = scheduledStops
                    .Where(s => s.AreaId.Equals(idArea) && s.LineId.Equals(idLinha))
                    .Sum(s => s.TonneLTH);
                graphicDataItem.OverlappedItems.Add(subGraphicDataItem);

                graphicDataItems.Add(graphicDataItem);
            }
            graphicData.Data = graphicDataItems;
            return graphicData;
        }

        /// <summary>
        /// Groups events by the value of their first attribute whose name matches
        /// AttributeGroupData, without the Ungroup step; First throws for an event that lacks it.
        /// </summary>
        public List<IGrouping<string, EventFrameAF>> GetGroupingBaseAir(GraphicRequest request, List<EventFrameAF> listEvents)
        {
            var attribute = request.AttributeGroupData;

            List<IGrouping<string, EventFrameAF>> groupEvents = listEvents.GroupBy(x => { return x.Attributes.Where(y => y.Name == attribute.Name).First().Value?.ToString(); }).ToList();

            return groupEvents;
        }

    }

}
