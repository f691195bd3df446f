/*
 * Manages origin records held in an XML-described table through the TableService base class. Reads
 * turn table rows into Origin models, hide those flagged Delete and sort them by Name. Create,
 * Edit and Delete map an Origin onto a DataTable row with OriginMapper and then call CheckIn on
 * the object from GetDatabaseAF. Deletion only sets the Delete flag and rewrites the row. Create
 * and Edit throw ExistingEntityByIdException when another non-deleted origin already has the same
 * name.
 */
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.ModelMapper;
using TableModel = Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Util;

namespace Melrovio.DallaTra.Service.Service
{
    public class OriginService : TableService
    {
        /// <summary>
        /// Table definition path, returned through the GetTablePath override.
        /// </summary>
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Origem.xml";

        public override string GetTablePath() => nameFileXML;

        private DataTable GetFilterDataTable() => GetDataTable();

        /// <summary>
        /// The Where and OrderBy run lazily over the materialized list, so callers must enumerate
        /// the result to apply them.
        /// </summary>
        public IEnumerable<TableModel.Origin> Get() =>
            GetAll<TableModel.Origin>().ToList().Where(x => x.Delete.Equals(false)).OrderBy(x => x.Name);

        /// <summary>
        /// Unlike the name lookups, this also matches origins flagged Delete. It returns null when
        /// no ID matches.
        /// </summary>
        public TableModel.Origin GetOriginById(Guid idOrigin)
        {
            var origins = GetAll<TableModel.Origin>().ToList();
            var typeEquipments = new TypeEquipmentService().FindAll().ToList();

            return origins.Where(x => x.ID.Equals(idOrigin)).FirstOrDefault();
        }

        public TableModel.Origin GetOriginByName(string name)
        {
            var origins = GetAll<TableModel.Origin>().ToList();
            var typeEquipments = new TypeEquipmentService().FindAll().ToList();

            // The name match is an exact, case-sensitive Equals, and deleted origins are skipped,
            // so the name of a deleted origin can be reused.
            var originResult = origins.Where(x => x.Name.Equals(name) && x.Delete.Equals(false));
            if (originResult == null) return null;
            return originResult.FirstOrDefault();
        }

        public TableModel.Origin GetOriginByNameAndDifferenceId(string name, Guid id)
        {
            var origins = GetAll<TableModel.Origin>().ToList();
            var typeEquipments = new TypeEquipmentService().FindAll().ToList();

            // Excludes the edited record itself, so saving an origin under its current name does
            // not count as a duplicate.
            return origins.Where(x => x.Name.Equals(name) && x.ID != id && x.Delete.Equals(false)).FirstOrDefault();
        }

        /// <summary>
        /// Both counts are taken before Distinct, so they give the number of non-deleted origins
        /// before any duplicates are removed.
        /// </summary>
        public IEnumerable<TableModel.Origin> GetOriginsByRequest(SearchEvent request, out int totalRecords, out int filterRecords) =>
            GetOriginRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();

        private IEnumerable<TableModel.Origin> GetOriginRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            var dtOrigins = GetDataTable();

            var origins = Get().ToList();
            totalRecords = origins.Count();

            filterRecords = origins.Count();

            return origins.OrderBy(x => x.Name);
        }

        /// <summary>
        /// The ID is assigned before the checks. The name check runs first, so a duplicate name
        /// gets the by-name message.
        /// </summary>
        public void Create(TableModel.Origin origin)
        {
            origin.ID = Guid.NewGuid();
            if (GetOriginByName(origin.Name) != null) throw new ExistingEntityByIdException(
                        MessageException.ExistingEntityByName(origin.Name.ToString(), "origem"));

            if (GetOriginById(origin.ID.Value) != null) throw new ExistingEntityByIdException(
                        MessageException.ExistingEntityById(origin.Name.ToString(), "origem"));

            var origins = GetDataTable();
            var originRow = origins.NewRow();
            SetFieldsOrigin(originRow, origin);
            origins.Rows.Add(originRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(TableModel.Origin origin)
        {
            // origin.ID.Value throws InvalidOperationException when ID has no value.
            if (GetOriginByNameAndDifferenceId(origin.Name, origin.ID.Value) != null) throw new ExistingEntityByIdException(
                       MessageException.ExistingEntityByName(origin.Name.ToString(), "origem"));

            var origins = GetDataTable();
            var tableService = new OriginService();
            // Recupera a linha do DataTable pelo Id da tabela
            var originRow = GetById(origins, origin, tableService.GetTableXML());
            // Atualiza as configurações da linha do DataTable com base no modelo da tabela

            OriginMapper.OriginToRow(origin, GetTableXML(), originRow);
            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid originId)
        {
            var origins = GetDataTable();

            // An unknown ID yields null, and the next line then throws NullReferenceException.
            var origin = GetOriginById(originId);
            origin.Delete = true;

            var tableService = new OriginService();
            // Recupera a linha do DataTable pelo Id da origem
            var originRow = GetById(origins, origin, tableService.GetTableXML());
            // Atualiza as configurações da linha da origem
            OriginMapper.OriginToRow(origin, GetTableXML(), originRow);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Reads the table XML from a new OriginService instance and not from this one.
        /// </summary>
        private void SetFieldsOrigin(DataRow originRow, TableModel.Origin origin)
        {
            var tableService = new OriginService();
            OriginMapper.OriginToRow(origin, tableService.GetTableXML(), originRow);
        }
    }
}
