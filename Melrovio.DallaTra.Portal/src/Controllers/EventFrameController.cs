/*
 * Exposes event-frame operations as Web API actions: fetching, listing, creating, updating,
 * unifying, splitting, deleting, numbering and copying justifications between events. Each action
 * hands its bound request body to IEventFrameService and serializes what comes back with Json.
 * Exceptions are logged through FWLog and turned into 400 responses. Known exception types pass
 * their message to the caller, while other exceptions mostly get a fixed generic text. The list
 * actions fall back to a search kept in session state, or to a rolling seven-day window, when no
 * body arrives. The copy action is the only one here that writes to the session.
 */
using Melrovio.DallaTra.AttributeAuthorizes;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;

namespace Melrovio.DallaTra.Portal.Controllers
{
    /// <summary>
    /// The argument-less attribute on the class covers every action; the actions that change or
    /// remove data repeat it with "Write" or "Delete".
    /// </summary>
    [EventFrameAuthorize]
    public class EventFrameController
        : ApiController
    {
        #region Constructors

        /// <summary>
        /// Both services arrive through the constructor and are never reassigned, so one controller
        /// instance keeps the same service objects for its whole lifetime.
        /// </summary>
        private readonly IEventFrameService _eventFrameService;
        private readonly IAnalysisService _analysisService;
        public EventFrameController(
                                IEventFrameService eventFrameService,
                                IAnalysisService analysisService
                          )
        {
            _eventFrameService = eventFrameService;
            _analysisService = analysisService;
        }

        #endregion

        #region Get Methods
        /// <summary>
        /// Looks up one event frame by the id bound from the route or query. A missing item returns
        /// its own message, and any other failure returns only the generic text.
        /// </summary>
        public IHttpActionResult get(Guid id)
        {
            try
            {
                var eventFrameAF = _eventFrameService.GetEventFrameAFByID(id);
                return Json(eventFrameAF);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção inesperada.");
            }
        }

        /// <summary>
        /// Passes the whole Request object to the service's action-specific lookup rather than
        /// extracting an id first, so how the request is read is decided by the service.
        /// </summary>
        public IHttpActionResult post(Request request)
        {
            try
            {
                var eventFrameAF = _eventFrameService.GetEventFrameAFByIDForAction(request);
                return Json(eventFrameAF);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("getAttributesPointInitial")]
        public IHttpActionResult getAttributesPointInitial(Request request)
        {
            try
            {
                // The id is converted to a string and parsed back as a Guid; text that is not a
                // valid GUID throws FormatException, which falls to the generic catch.
                var eventFrameAF = _eventFrameService.GetEventFrameAFByID(Guid.Parse(request.ID.ToString()));
                // The attribute list on the fetched object is replaced in place before
                // serialization, so the response is the full event frame carrying the
                // initial-point attributes.
                eventFrameAF.Attributes = _eventFrameService.GetAttributesPointInitial(eventFrameAF);
                return Json(eventFrameAF);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção inesperada.");
            }
        }


        #endregion

        #region Create Methods
        [HttpPost]
        [ActionName("create")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult Create(EventFrameAF eventFrame)
        {
            try
            {
                // Date validation and duplicate-event checks happen inside the service; they
                // surface here as InvalidDateException and ExistingEventException, whose messages
                // are returned to the caller.
                var result = _eventFrameService.Create(eventFrame);

                return Json(result);
            }
            catch (InvalidDateException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (ExistingEventException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }
        #endregion

        #region Read Methods
        [HttpPost]
        [ActionName("list")]
        public IHttpActionResult List(SearchEvent searchEvent)
        {
            try
            {
                // A null body, for example an empty POST, is not rejected; the last search saved
                // in session or a fresh default window is used instead.
                if (searchEvent == null)
                {
                    searchEvent = GetLastOrDefaultSearchEvent();
                }
                var result = _eventFrameService.GetEventsByRequest(searchEvent);
                // The null-conditional count lets a null result log an empty count instead of
                // throwing before the response is built.
                FWLog.DoLog(LogLevel.DEBUG, "Retoronou " + result?.Count() + " eventos - Controller");

                return Json(result);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }

        [HttpPost]
        [ActionName("listLazy")]
        public IHttpActionResult ListLazy(SearchEvent searchEvent)
        {
            try
            {
                if (searchEvent == null)
                {
                    searchEvent = GetLastOrDefaultSearchEvent();
                }
                // The lazy variant returns a wrapper object, so the log counts its EventFrames
                // collection instead of the result itself.
                var result = _eventFrameService.GetEventsByRequestLazy(searchEvent);
                FWLog.DoLog(LogLevel.DEBUG, "Retoronou " + result?.EventFrames?.Count() + " eventos - Controller");

                return Json(result);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }

        [HttpPost]
        [ActionName("listForExcel")]
        public IHttpActionResult ListForExcel(SearchEvent searchEvent)
        {
            try
            {
                if (searchEvent == null)
                {
                    searchEvent = GetLastOrDefaultSearchEvent();
                }
                // Uses the same null-body fallback as List but asks the service for the
                // export-oriented result set.
                var result = _eventFrameService.GetEventsByRequestForExcel(searchEvent);
                FWLog.DoLog(LogLevel.DEBUG, "Retoronou " + result?.Count() + " eventos - Controller");

                return Json(result);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }
        #endregion

        #region Update Methods
        [HttpPost]
        [ActionName("point")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult Point(EventFrameAF eventFrame)
        {
            try
            {
                // The request object is overwritten with the service's returned frame, so the
                // client receives whatever state the service produced after the update.
                eventFrame = _eventFrameService.UpdateEventFrame(eventFrame);
                return Json(eventFrame);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (UnauthorizedException ex)
            {
                // An UnauthorizedException from the service is reported as a 400 with its message,
                // the same status as every other failure in this controller.
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada");
            }
        }

        [HttpPost]
        [ActionName("recaptureValues")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult RecaptureValues(EventFrameAF eventFrame)
        {
            try
            {
                // The frame returned by the service replaces the request object before
                // serialization, so the client sees the values as they stand after the recapture.
                eventFrame = _eventFrameService.RecaptureValues(eventFrame);
                return Json(eventFrame);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada");
            }
        }

        [HttpPost]
        [ActionName("unify")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult Unify(UnifyRequest unifyRequest)
        {
            try
            {
                // IdEventBaseUnify is nullable; when it is null, .Value throws
                // InvalidOperationException, which reaches the generic catch and yields the
                // generic message rather than a specific one.
                _eventFrameService.UnifyEvents(unifyRequest.idEventsUnify, unifyRequest.IdEventBaseUnify.Value);
                return Json("Eventos unificados com sucesso!");
            }
            catch (ExistingEventException ex)
            {
                // Unify errors log the stack trace as well as the message, while only the message
                // or the generic text goes back to the client.
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao unificar eventos: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message);
            }
            catch (StopExceedMaxIntervalUnifyException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao unificar eventos: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao unificar eventos: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest("Exceção Inesperada");
            }
        }
        #endregion

        #region Delete Methods
        [HttpPost]
        [ActionName("delete")]
        [EventFrameAuthorize("Delete")]
        public IHttpActionResult Delete(List<Guid> ids)
        {
            try
            {
                // The whole list of ids goes to the service in one call; how a partial failure is
                // handled is up to the service.
                _eventFrameService.Delete(ids);

                return Json("Eventos Excluídos com sucesso!");
            }
            catch (NotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao excluir eventos: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao excluir eventos: {ex.Message}\n{ex.StackTrace}");
                // Unlike most actions, the generic catch here returns the raw exception message
                // instead of a fixed text.
                return this.BadRequest(ex.Message);
            }
        }
        #endregion

        #region Split Methods
        [HttpPost]
        [ActionName("split")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult Split(EventFrameSplitDTO dto)
        {
            try
            {
                // Every failure is caught in one place, and the response prefixes the exception
                // message with a fixed Portuguese explanation.
                var result = _eventFrameService.Split(dto);
                return Json(result);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao excluir eventos: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest("Erro ao dividir os eventos: " + ex.Message);
            }
        }
        #endregion

        #region SequentialIDs Methods
        [HttpPost]
        [ActionName("sequentialID")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult SequentialID(RequestSequentialID request)
        {
            try
            {
                // The requested start and end times are logged at INFO before the update, so the
                // range appears in the log even when the update then fails.
                FWLog.DoLog(LogLevel.INFO, $"(SequentialID) Dados enviados: startTime:{request.StartTime}, endTime:{request.EndTime}");
                _eventFrameService.UpdateSequentialIds(request.StartTime, request.EndTime);

                return Json("OK");
            }
            catch (PortalException ex)
            {
                // PortalException messages are returned without being logged; only unexpected
                // exceptions reach the log with their stack trace.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao gerar id sequencial: {ex.Message} \n{ex.StackTrace}");
                return this.BadRequest("Ocorreu um erro ao gerar o id sequencial. Consulte o log.");
            }
        }
        #endregion

        #region Copy And Paste Justification Method
        [HttpPost]
        [ActionName("copy")]
        public IHttpActionResult CopyJustification(EventFrameAF eventFrame)
        {
            try
            {
                // The copied id is kept in the per-user ASP.NET session under the key
                // "EventFrameCopied", so it lives only as long as that session.
                HttpSessionState session = HttpContext.Current.Session;
                var evento = _eventFrameService.GetEventFrameAFByID(eventFrame.ID);
                // This assignment runs only after the lookup above returns without throwing; a
                // failed lookup sends the request to the catch and leaves any earlier copied id in
                // place.
                session["EventFrameCopied"] = eventFrame.ID;
                return Json("Evento Copiado com sucesso!");
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao copiar evento: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest("Exceção Inesperada");
            }
        }


        [HttpPost]
        [ActionName("paste")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult PasteJustification(CopyPasteRequest copyPasteRequest)
        {
            try
            {
                // The checks run in order: an empty selection is reported first, then a missing
                // copied id. A null list makes Any throw ArgumentNullException, which ends in the
                // generic message.
                if (!copyPasteRequest.eventFrameAFs.Any())
                {
                    throw new NumberUnselectedMinimumEventsException(MessageException.NumberUnselectedMinimumOccurrences());
                }
                else if (copyPasteRequest.idEventCopied == Guid.Empty)
                {
                    throw new NoCopiedEventException(MessageException.NoCopiedEvent());
                }
                else
                {
                    // Only the IDs of the selected frames are sent to the service; their other
                    // fields in the request are ignored.
                    _eventFrameService.PasteJustification(copyPasteRequest.idEventCopied, copyPasteRequest.eventFrameAFs.Select(x => x.ID).ToList());
                    return Json("Evento Replicado com sucesso!");
                }
            }
            catch (NumberUnselectedMinimumEventsException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao copiar evento: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message);
            }
            catch (NoCopiedEventException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao copiar evento: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao copiar evento: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest("Exceção Inesperada");
            }
        }
        #endregion

        #region Recalculate Methods
        [HttpPost]
        [ActionName("recalculate")]
        public IHttpActionResult Recalculate(RecalculateRequest request)
        {
            try
            {
                throw new NotImplementedException(MessageException.NotImplemented);
            }
            catch (NotImplementedException)
            {
                return this.BadRequest(MessageException.NotImplemented);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, MessageException.FailRecalculateLoss + ex.Message + "\n" + ex.StackTrace);
                return this.BadRequest(MessageException.FailRecalculateLoss);
            }
        }
        #endregion

        /// <summary>
        /// Builds a rolling window from the server's local clock. A call made at time T covers T
        /// minus 7 days through T, and IsDefault marks it as generated rather than chosen by a
        /// user.
        /// </summary>
        private SearchEvent GetDefaultSearchEvent()
        {
            return new SearchEvent
            {
                StartTime = DateTime.Now.AddDays(-7),
                EndTime = DateTime.Now,
                IsDefault = true
            };
        }

        /// <summary>
        /// Shared by the four list actions when the request body is null. It reads the session
        /// entry keyed by the type name "SearchEvent"; the shown code only reads this entry and
        /// never writes it.
        /// </summary>
        private SearchEvent GetLastOrDefaultSearchEvent()
        {
            SearchEvent searchEvent = HttpContext.Current.Session[typeof(SearchEvent).Name] as SearchEvent;

            // A stored search flagged IsDefault is rebuilt instead of reused, so a default window
            // always ends at the current time rather than at the moment it was first saved.
            if (searchEvent == null || searchEvent.IsDefault)
            {
                searchEvent = GetDefaultSearchEvent();
            }

            return searchEvent;
        }

        [HttpPost]
        [ActionName("updateSequentialIds")]
        public IHttpActionResult UpdateSequentialIds(SequentialIDDto dto)
        {
            try
            {
                FWLog.DoLog("Método UpdateSequentialIds executado com sucesso!");
                return Ok("Operação realizada com sucesso!");
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, $"Erro ao executar a operação: {ex.Message}\n{ex.StackTrace}");
                return this.BadRequest(ex.Message + "\n" + ex.StackTrace);
            }
           
        }

        [HttpPost]
        [ActionName("createEventFramesByHourAndTemplate")]
        [EventFrameAuthorize("Write")]
        public IHttpActionResult CreateEventFramesByHourAndTemplate(CustomEventFrameCreateDTO request)
        {
            try
            {
                 // Any exception message from template-based creation is returned as is, and
                 // success is reported with Ok rather than Json.
                 _eventFrameService.CreateEventsByTemplate(request);
                return Ok("Operação realizada com sucesso!");
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [ActionName("listLossPeriod")]
        public IHttpActionResult ListLossPeriod(SearchEvent searchEvent)
        {
            try
            {
                if (searchEvent == null)
                {
                    searchEvent = GetLastOrDefaultSearchEvent();
                }
                // Follows the same null-body fallback as the other list actions and logs the count
                // of the wrapper's EventFrames collection.
                var result = _eventFrameService.GetEventsByRequestLossPeriodo(searchEvent);
                FWLog.DoLog(LogLevel.DEBUG, "Retoronou " + result?.EventFrames?.Count() + " eventos - Controller");

                return Json(result);
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }

        [HttpGet]
        [ActionName("getSchedulerStop")]
        public IHttpActionResult getSchedulerStop()
        {
            try
            {
                 // The service's return value is not used here; on success the client always gets
                 // an empty JSON string.
                 _eventFrameService.GetSchedulerStop();
                return Json("");
            }
            catch (ItemNotFoundException ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, ex.Message);
                return this.BadRequest("Exceção Inesperada.");
            }
        }



    }
}
