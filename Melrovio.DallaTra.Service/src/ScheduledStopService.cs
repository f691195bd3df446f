/*
 * Manages scheduled stop records in an AF table described by an XML file. Lookups, create, edit
 * and soft delete follow the same FindAll, DataRow, ScheduledStopMapper and check-in path as the
 * other table services. Unlike them, uniqueness means one stop per line per calendar day.
 * FindAllWithEntities fills each stop's event, area, line and motive through the injected
 * services.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Service.ModelMapper;

namespace Melrovio.DallaTra.Service
{
    public class ScheduledStopService : TableService, IScheduledStopService
    {
        /// <summary>
        /// The four related services are set only by the four-argument constructor; the
        /// parameterless one leaves them null, so FindAllWithEntities needs an instance built with
        /// the former.
        /// </summary>
        private readonly IEventService _eventService;
        private readonly IAreaService _areaService;
        private readonly ILineService _lineService;
        private readonly IMotiveService _motiveService;
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Parada Programada.xml";


        public ScheduledStopService(
            IEventService eventService, 
            IAreaService areaService, 
            ILineService lineService,
            IMotiveService motiveService)
        {
            _eventService = eventService;
            _areaService = areaService;
            _lineService = lineService;
            _motiveService = motiveService;
        }

        public ScheduledStopService() { }

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        public IEnumerable<ScheduledStop> FindAll()
        {
            // Soft-deleted stops are removed here, so every lookup and conflict check below sees
            // only live stops, ordered by name.
            return GetAll<ScheduledStop>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }

        public ScheduledStop GetById(Guid idScheduledStop)
        {
            return FindAll().Where(x => x.ID.Equals(idScheduledStop)).FirstOrDefault();
        }

        public ScheduledStop GetByName(string name)
        {
            var scheduledStopResult = FindAll().Where(x => x.Name.Equals(name) && x.Delete == false);
            if (scheduledStopResult == null) return null;
            else
            {
                return scheduledStopResult.FirstOrDefault();
            }
        }

        public ScheduledStop GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
        }

        public void Create(ScheduledStop scheduledStop)
        {
            scheduledStop.ID = Guid.NewGuid();
            // Only the date part is compared. A stop at 08:00 and another at 22:00 on the same day
            // for the same line conflict, while the same day on a different line does not. A null
            // LineId matches other stops whose LineId is also null.
            if (FindAll().ToList().Any(x => x.Date.Date == scheduledStop.Date.Date && x.LineId == scheduledStop.LineId))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(scheduledStop.Name.ToString(), "linha"));
            }
            if (GetById(scheduledStop.ID.Value) != null)
            {   
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(scheduledStop.Name.ToString(), "linha"));
            }

            var scheduledStopTable = GetDataTable();
            DataRow scheduledStopRow = scheduledStopTable.NewRow();
            SetFieldsScheduledStop(scheduledStopRow, scheduledStop);
            scheduledStopTable.Rows.Add(scheduledStopRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(ScheduledStop scheduledStop)
        {
            // Applies the same day-and-line rule as Create, excluding the stop's own ID so it can
            // be saved on its unchanged date.
            if (FindAll().ToList().Any(x => x.ID != scheduledStop.ID.Value && x.Date.Date == scheduledStop.Date.Date && x.LineId == scheduledStop.LineId))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(scheduledStop.Name.ToString(), "linha"));
            }

            DataTable scheduledStopTable = GetDataTable();
            DataRow scheduledStopRow = GetById(scheduledStopTable, scheduledStop, GetTableXML());
            ScheduledStopMapper.ScheduledStopToRow(scheduledStop, GetTableXML(), scheduledStopRow);
            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid scheduledStopId)
        {
            DataTable scheduledStopTable = GetDataTable();
            ScheduledStop scheduledStop = GetById(scheduledStopId);

            // The flag is written back into the existing row, so the stop stays stored but FindAll
            // no longer returns it.
            scheduledStop.Delete = true;

            DataRow scheduledStopRow = GetById(scheduledStopTable, scheduledStop, GetTableXML());
            ScheduledStopMapper.ScheduledStopToRow(scheduledStop, GetTableXML(), scheduledStopRow);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsScheduledStop(DataRow scheduledStopRow, ScheduledStop scheduledStop)
        {
            TableXML scheduledStopTableXML = GetTableXML();
            ScheduledStopMapper.ScheduledStopToRow(scheduledStop, scheduledStopTableXML, scheduledStopRow);
        }


        public IEnumerable<ScheduledStop> FindAllWithEntities()
        {
            // FindAll copies GetAll into a list before its filter and ordering, so the loop's
            // assignments land on the same objects the caller gets when it enumerates the returned
            // sequence again.
            var scheduledStops = FindAll();
            foreach(var scheduledStop in scheduledStops)
            {
                // EventId is not nullable and is compared with Guid.Empty directly; the other ids
                // are nullable, and GetValueOrDefault makes both null and Guid.Empty skip the
                // lookup.
                if (scheduledStop.EventId != Guid.Empty)
                    scheduledStop.Event = _eventService.GetById(scheduledStop.EventId);

                if (scheduledStop.AreaId.GetValueOrDefault() != Guid.Empty)
                    scheduledStop.Area = _areaService.GetById(scheduledStop.AreaId.Value);

                if (scheduledStop.LineId.GetValueOrDefault() != Guid.Empty)
                    scheduledStop.Line = _lineService.GetById(scheduledStop.LineId.Value);

                if (scheduledStop.MotiveId.GetValueOrDefault() != Guid.Empty)
                    scheduledStop.Motive = _motiveService.GetById(scheduledStop.MotiveId.Value);
            }

            return scheduledStops;
        }
    }
}
