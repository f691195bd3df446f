/*
 * Manages events stored as rows of a table described by an XML file, on top of the shared
 * TableService base. Reads go through FindAll, which loads every row as an Event, drops those
 * flagged Delete and sorts by name. The lookups by ID and by name all filter that list, so deleted
 * events are invisible to them. Create, Edit and Delete each run those lookups first, then write
 * the entity into a DataRow through EventMapper and call CheckIn on the object from GetDatabaseAF.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service
{

    public class EventService : TableService, IEventService
    {
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Evento.xml";

        #region Methods

        #region Private Methods

        /// <summary>
        /// Supplies this service's XML table path to the TableService base through the override.
        /// </summary>
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        #endregion Private Methods

        #region Public Methods
        public IEnumerable<Event> FindAll()
        {
            // Each lookup below calls FindAll afresh, so each one runs GetAll and filters the full
            // list again.
            return GetAll<Event>().ToList()
                         .Where(x => x.Delete == false)
                         .OrderBy(x => x.Name);
        }
        public Event GetById(Guid idEvent)
        {
            // Returns null when no active event has this ID, including when the row exists but is
            // flagged Delete.
            return FindAll()
                   .Where(x => x.ID.Equals(idEvent))
                   .FirstOrDefault();
        }

        public Event GetByName(string name)
        {
            var eventDB = FindAll();
            var typeEquipmentDB = new TypeEquipmentService().FindAll().ToList();

            // The match is exact and case-sensitive, so "Pump" and "pump" count as two different
            // names.
            var eventResult = eventDB
                .Where(x => x.Name.Equals(name) && x.Delete == false);

            return eventResult == null ?
                                  null :
                                  eventResult.FirstOrDefault();
        }

        /// <summary>
        /// Edit uses this to find another active event with the same name; the event's own ID is
        /// excluded, so saving it unchanged does not clash with itself.
        /// </summary>
        public Event GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll()
                  .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)
                  .FirstOrDefault();
        }

        public void Create(Event evnt)
        {
            // The ID is assigned before the checks, so the caller's object keeps this new ID even
            // when a check below throws.
            evnt.ID = Guid.NewGuid();

            // Only active events block a name, so a name held only by a deleted event can be
            // reused.
            if (GetByName(evnt.Name) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(evnt.Name.ToString(), "origem"));
            }

            if (GetById(evnt.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(evnt.Name.ToString(), "origem"));
            }

            var tableEvent = GetDataTable();
            // NewRow gives a detached row with the table's schema; it joins the table only at
            // Rows.Add, after the mapper has filled it.
            var eventRow = tableEvent.NewRow();

            SetFieldsEvent(eventRow, evnt);

            tableEvent.Rows.Add(eventRow);
            GetDatabaseAF().CheckIn();
        }

        public void Edit(Event evnt)
        {
            // ID.Value throws InvalidOperationException if the incoming event carries no ID.
            if (GetByNameAndDifferenceId(evnt.Name, evnt.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(evnt.Name.ToString(), "origem"));
            }

            DataTable table = GetDataTable();
            // The existing row is found through the base-class GetById overload, and the mapper
            // then overwrites it in place.
            DataRow row = GetById(table, evnt, new EventService().GetTableXML());

            EventMapper.EventToRow(evnt, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Soft delete: the row stays in the table with Delete set to true. GetById only sees
        /// active events, so an unknown or already deleted ID is reported as not found.
        /// </summary>
        public void Delete(Guid eventId)
        {
            DataTable table = GetDataTable();

            Event evnt = GetById(eventId) ?? throw new ItemNotFoundException(MessageException.NotFound(eventId, "evento"));
            evnt.Delete = true;

            // The flag is written back through the same mapper as Edit, so every mapped field of
            // the loaded event is rewritten along with Delete.
            DataRow row = GetById(table, evnt, new EventService().GetTableXML());

            EventMapper.EventToRow(evnt, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsEvent(DataRow eventRow, Event evnt)
        {
            var eventXML = new EventService().GetTableXML();

            EventMapper.EventToRow(evnt, eventXML, eventRow);
        }

        #endregion Public Methods
        #endregion Methods
    }
}
