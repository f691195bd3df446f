/*
 * Contract for event frame work: creating single frames or frames by template, and updating,
 * splitting, deleting, unifying and pasting justification between frames. It also covers searching
 * by SearchEvent in full, lazy, Excel, maintenance, air loss and scheduled stop forms, converting
 * AFEventFrame lists to EventFrameAF models, reading frames by ID, recapturing values and updating
 * sequential IDs.
 */
using System;
using System.Collections.Generic;
using Melrovio.DallaTra.Portal.Model;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Time;
using OSIsoft.AF.EventFrame;

using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.Enums;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.EntityModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface IEventFrameService
    {
        EventFrameAF Create(EventFrameAF eventFrame);

        void CreateEventsByTemplate(CustomEventFrameCreateDTO request);

        EventFrameAF UpdateEventFrame(EventFrameAF eventFrame);

        bool Split(EventFrameSplitDTO splitDTO);

        /// <summary>
        /// Delete is overloaded for a list of Guids and for a single Guid.
        /// </summary>
        void Delete(List<Guid> idEvents);

        void Delete(Guid idEvent);

        void UnifyEvents(List<Guid> idsEvents, Guid idEventBase);

        /// <summary>
        /// The argument order differs from UnifyEvents: here the base event id comes first and the
        /// targets second.
        /// </summary>
        void PasteJustification(Guid idEventBase, List<Guid> idsEventsTarget);

        IEnumerable<AFEventFrame> GetEventsOnMemory(SearchEvent search);

        IEnumerable<EventFrameAF> GetEventsByRequest(SearchEvent search);

        IEnumerable<EventFrameAF> GetEventsByRequestForExcel(SearchEvent search);

        EventFrameDTO GetEventsByRequestLazy(SearchEvent search);

        IEnumerable<EventFrameAF> GetMaintenanceEventsByRequest(SearchEvent search);

        IEnumerable<AFEventFrame> GetAFEventsByRequest(SearchEvent search);
      
        AFEventFrame GetAFEventFrameById(Guid id);
        
        /// <summary>
        /// The attributes flag is required here, while the overload further down omits it; both
        /// take an optional SearchEvent that defaults to null.
        /// </summary>
        List<EventFrameAF> GetEventFramesAFFromAFEventFrames(List<AFEventFrame> eventFrames, bool attributes, SearchEvent search = null);

        List<EventFrameAF> GetEventFramesAFFromAFEventFramesForSearch(List<AFEventFrame> eventFrames);

        List<EventFrameAF> GetEventFramesAFFromAFEventFramesLazy(List<AFEventFrame> eventFrames, SearchEvent search = null);

        EventFrameAF GetEventFrameAFByID(Guid id);
        List<EventFrameAF> GetEventFrameAFsByID(List<Guid> listIds);
        /// <summary>
        /// Besides the EventFrameAF list, this overload returns a list of AFEventFrame through its
        /// out parameter.
        /// </summary>
        List<EventFrameAF> GetEventFrameAFsByID(List<Guid> listIds, out List<AFEventFrame> aFEventFrames);
        List<AFEventFrame> GetAFEventFramesByID(List<Guid> listIds);

        EventFrameAF GetEventFrameAFByIDForAction(Request request);
        List<AttributeAF> GetAttributesPointInitial(EventFrameAF eventFrame);
        SearchEvent GetParametersForSearchEvents();
        EventFrameAF RecaptureValues(EventFrameAF eventFrame);

        /// <summary>
        /// UpdateSequentialIds takes start and end bounds as strings here, while the parameterless
        /// overload below takes none.
        /// </summary>
        void UpdateSequentialIds(string startTimeConfig, string endTimeConfig);

        void UpdateSequentialIds();
        EventFrameDTO GetEventsByRequestLossPeriodo(SearchEvent search);

        List<EventFrameAF> GetEventFramesAFFromAFEventFrames(List<AFEventFrame> eventFrames, SearchEvent search = null);
        IEnumerable<EventFrameAF> GetEventsAirLossByRequest(SearchEvent search);
        void GetSchedulerStop();
        IEnumerable<EventFrameAF> GetEventsScheduledPlannedStopByRequest(SearchEvent search);
    }
}
