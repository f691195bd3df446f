/*
 * Serves chart data for the portal. GET actions return the search options a chart screen offers,
 * and POST actions take a request model from the body and return the series computed by
 * IGraphicService as JSON. Each action is a thin wrapper around one service call. PointmentTime
 * alone changes the request first, adding a status filter before reusing the events-over-time
 * query. On failure, an InvalidDateException has its own message returned in a 400 response, while
 * any other exception is logged with its stack trace and answered with a fixed generic message.
 */
using Melrovio.DallaTra.AttributeAuthorizes;
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.GraphicModel;
using Melrovio.DallaTra.Portal.Model.LogType;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using LogLevel = Melrovio.DallaTra.Log.core.log.LogLevel;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Portal.Controllers
{
    /// <summary>
    /// Applies to every action in this controller.
    /// </summary>
    [EventFrameAuthorize]
    public class GraphicController : ApiController
    {
        /// <summary>
        /// Injected through the constructor and used by every action. The controller holds no other
        /// state between requests.
        /// </summary>
        private readonly IGraphicService _graphicService;

        public GraphicController(IGraphicService graphicService)
        {
            _graphicService = graphicService;
        }

        #region Search View data
        [HttpGet, ActionName("getParameters")]
        public IHttpActionResult GetParameters()
        {
            try
            {
                // The general chart search options. These GET actions take no dates, so they have
                // only the generic catch.
                var graphicSearchview = _graphicService.GetGraphicSearchForView();
                return Json(graphicSearchview);
            }
            catch (Exception ex)
            {
                // The log entry includes the stack trace, unlike the client reply, which always
                // carries the generic text.
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao carregar paremetros de gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("getParametersForMTBF")]
        public IHttpActionResult GetParametersForMTBF()
        {
            try
            {
                // Same pattern as getParameters, but with the search options the service builds
                // for the MTBF chart.
                var graphicSearchview = _graphicService.GetGraphicSearchForMTBF();
                return Json(graphicSearchview);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao carregar paremetros de gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("getParametersForMTTR")]
        public IHttpActionResult GetParametersForMTTR()
        {
            try
            {
                // Search options the service builds for the MTTR chart.
                var graphicSearchview = _graphicService.GetGraphicSearchForMTTR();
                return Json(graphicSearchview);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao carregar paremetros de gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }
        #endregion

        #region Graphics
        [HttpPost, ActionName("paretoxy")]
        public IHttpActionResult ParetoXY(GraphicRequestEventsTime graphicRequest)
        {
            try
            {
                // The Pareto chart takes the same request model as eventsTime,
                // GraphicRequestEventsTime.
                var graphicData = _graphicService.GetGraphicDataForParetoXY(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                // Date validation errors are logged, and their message is sent back so the user
                // can correct the range. This catch must stay above the general one to be reached.
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico pareto xy: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico pareto xy: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("pie")]
        public IHttpActionResult Pie(GraphicRequest graphicRequest)
        {
            try
            {
                // The pie chart takes the plain GraphicRequest model rather than the events-time
                // one.
                var graphicData = _graphicService.GetGraphicDataForPie(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico pizza: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico pizza: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("eventsTime")]
        public IHttpActionResult EventsTime(GraphicRequestEventsTime graphicRequest)
        {
            try
            {
                // The same service method also serves pointmentTime, which narrows the filters
                // first.
                var graphicData = _graphicService.GetGraphicDataForEventsTime(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico eventos x tempo: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico eventos x tempo: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("pointmentTime")]
        public IHttpActionResult PointmentTime(GraphicRequestEventsTime graphicRequest)
        {
            try
            {
                // Read on every call. The name of the status attribute comes from configuration,
                // not from the request.
                var statusEventName= AFConfig.Config.GetAppSetting("AttributeNameStatusEvent");
                // Copies the caller's filters into a new list so the extra filter can be added
                // even if the bound collection does not support Add. If FilterDataAttributes is
                // null, the List constructor throws ArgumentNullException, which ends in the
                // generic reply.
                var statusFilter = new List<AttributeAF>(graphicRequest.FilterDataAttributes);
                // Example: with filters [A], the list becomes [A, (status attribute name, integer
                // value of RunningStatusType.Pointment as text)].
                statusFilter.Add(new AttributeAF(statusEventName, ((int)RunningStatusType.Pointment).ToString()));
                // The request object itself now carries the extended filter list when it is passed
                // to the service.
                graphicRequest.FilterDataAttributes = statusFilter;
                // Same query as eventsTime, restricted by the added status filter.
                var graphicData =_graphicService.GetGraphicDataForEventsTime(graphicRequest);
               
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                // Uses the same log text as eventsTime, so log entries from the two actions read
                // alike.
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico eventos x tempo: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico eventos x tempo: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("mtbf")]
        public IHttpActionResult MTBF(GraphicRequestMTBF graphicRequest)
        {
            try 
            {
                // MTBF data uses its own request model, GraphicRequestMTBF.
                var graphicData = _graphicService.GetGraphicDataForMTBF(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico MTBF: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico MTBF: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("mttr")]
        public IHttpActionResult MTTR(GraphicRequestMTTR graphicRequest)
        {
            try
            {
                // MTTR data uses GraphicRequestMTTR.
                var graphicData = _graphicService.GetGraphicDataForMTTR(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico MTTR: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico MTTR: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("management-panel")]
        public IHttpActionResult ManagementPanel(GraphicRequestMTTR graphicRequest)
        {
            try {
                // The management panel is built from the same GraphicRequestMTTR model as the MTTR
                // chart, but through a separate service method.
                var graphicData = _graphicService.GetGraphicDataForManagementPanel(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico painel de gestão: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico painel de gestão: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("getAir")]
        public IHttpActionResult GetAir()
        {
            try
            {
                // Search options for the air charts, from GetGraphicSearchForViewAir.
                var graphicSearchview = _graphicService.GetGraphicSearchForViewAir();
                return Json(graphicSearchview);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao carregar paremetros de gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("airLoss")]
        public IHttpActionResult AirLoss(GraphicRequest graphicRequest)
        {
            try
            {
                // The three air actions take the same GraphicRequest model and differ only in the
                // service method they call.
                var graphicData = _graphicService.GetGraphicDataForAir(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("airLossLine")]
        public IHttpActionResult AirLossLine(GraphicRequest graphicRequest)
        {
            try
            {
                // Line-chart variant of the air data.
                var graphicData = _graphicService.GetGraphicDataForAirLine(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("airLossLinePie")]
        public IHttpActionResult AirLossLinePie(GraphicRequest graphicRequest)
        {
            try
            {
                // Pie variant of the air line data.
                var graphicData = _graphicService.GetGraphicDataForAirLinePie(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet, ActionName("getGraphicScheduledPlannedStop")]
        public IHttpActionResult GetGraphicScheduledPlannedStop()
        {
            try
            {
                // Calls the same GetGraphicSearchForViewAir as getAir, so both endpoints return
                // the same search view.
                var graphicSearchview = _graphicService.GetGraphicSearchForViewAir();
                return Json(graphicSearchview);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao carregar paremetros de gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost, ActionName("graphicScheduledPlannedStop")]
        public IHttpActionResult GraphicScheduledPlannedStop(GraphicRequest graphicRequest)
        {
            try
            {
                // Chart data for scheduled planned stops. Error handling is the same as for the
                // other POST chart actions.
                var graphicData = _graphicService.GetGraphicScheduledPlannedStop(graphicRequest);
                return Json(graphicData);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar dados do gráfico: {ex.Message}\n {ex.StackTrace}");
                return BadRequest("Exceção inesperada.");
            }
        }

        #endregion
    }
}
