/*
 * Declares the charting operations: search-option views for filter screens, GraphicData builders
 * for Pareto, pie, events-time, MTBF, MTTR, management-panel, air and scheduled-stop charts, and
 * grouping and duration helpers over EventFrameAF lists. Most builders take a GraphicRequest or a
 * request type named for the chart. Grouping helpers return string-keyed groups, and RegroupEvents
 * accepts that same shape, so GetGroupingBase output can be passed straight into it.
 */
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.GraphicModel;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service.Contracts.Regular
{
    public interface IGraphicService
    {
        GraphicSearchView GetGraphicSearchForView();

        GraphicSearchViewMTBF GetGraphicSearchForMTBF();

        GraphicSearchViewMTTR GetGraphicSearchForMTTR();


        GraphicData GetGraphicDataForParetoXY(GraphicRequest graphicRequest);

        GraphicData GetGraphicDataForPie(GraphicRequest graphicRequest);

        GraphicData GetGraphicDataForEventsTime(GraphicRequestEventsTime graphicRequest);



        /// <summary>
        /// Takes the events-time request type, whereas GetGroupingBase and GetGroupingBaseLine take
        /// a plain GraphicRequest with the same event list and return shape.
        /// </summary>
        List<IGrouping<string, EventFrameAF>> GetGroupingBaseByTimeMeasure(GraphicRequestEventsTime request, List<EventFrameAF> listEvents);

        GraphicData GetGraphicDataForMTBF(GraphicRequestMTBF graphicRequest);

        GraphicData GetGraphicDataForMTTR(GraphicRequestMTTR graphicRequest);

        GraphicData GetGraphicDataForManagementPanel(GraphicRequest graphicRequest);

        List<IGrouping<string, EventFrameAF>> GetGroupingBase(GraphicRequest request, List<EventFrameAF> listEvents);

        List<IGrouping<string, EventFrameAF>> RegroupEvents(GraphicRequest request, List<IGrouping<string, EventFrameAF>> groupEvents);

        /// <summary>
        /// Each group holds DateTime and GroupEvent pairs, so one key can carry several dates;
        /// GetGroupingBaseOverTime instead returns a single dictionary with one GroupEvent per
        /// DateTime.
        /// </summary>
        List<IGrouping<string, KeyValuePair<DateTime, GroupEvent>>> GetGroupingBaseOverTimeGeneric(GraphicRequest request, List<EventFrameAF> listEvents);

        Dictionary<DateTime, GroupEvent> GetGroupingBaseOverTime(GraphicRequest request, List<EventFrameAF> listEvents);

        double GetDurationEvent(EventFrameAF eventFrame);

        bool CheckEventActiveInPeriod(EventFrameAF evt, Period period);

        /// <summary>
        /// Returns a TimeSpan tied to a Period, unlike GetDurationEvent, which returns a double
        /// from the event alone.
        /// </summary>
        TimeSpan CalculateDurationEventInDate(EventFrameAF evt, Period period);

        GraphicSearchView GetGraphicSearchForViewAir();

        /// <summary>
        /// Recupera dados para gráficos dos ativos de ar
        /// </summary>
        /// <param name="graphicRequest">Requisição contendo as informações para a pesquisa dos eventos de parada</param>
        /// <returns>Retorna uma lista de gráficos de ar</returns>
        List<GraphicData> GetGraphicDataForAir(GraphicRequest graphicRequest);
       
        List<IGrouping<string, EventFrameAF>> GetGroupingBaseLine(GraphicRequest request, List<EventFrameAF> listEvents);

        /// <summary>
        /// Método para popular os dados do gráfico de linha
        /// </summary>
        /// <param name="graphicRequest">Request</param>
        GraphicData GetGraphicDataForAirLine(GraphicRequest graphicRequest);

        /// <summary>
        /// Método para popular os dados do gráfico de Pie
        /// </summary>
        /// <param name="graphicRequest">Request</param>
        GraphicData GetGraphicDataForAirLinePie(GraphicRequest graphicRequest);

        /// <summary>
        /// Follows the same single-request, single-GraphicData shape as the Pareto and pie
        /// builders.
        /// </summary>
        GraphicData GetGraphicScheduledPlannedStop(GraphicRequest graphicRequest);
    }
}
