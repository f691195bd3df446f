/*
 * Keeps process responsibles as rows of a table reached through the inherited TableService
 * members. FindAll loads every record, discards those flagged Delete and sorts by Name, and all
 * lookups, the paged request and the duplicate-name checks are built on it. Each write (Create,
 * Edit, Delete) takes the DataTable, maps the full entity into a row with ResponsibleProcessMapper
 * and the current TableXML, then calls CheckIn on the AF database. Delete only flags a record, so
 * it stays in the table but is hidden from every read here.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service
{
    public class ResponsibleProcessService : TableService, IResponsibleProcessService
    {
        /// <summary>
        /// Application-relative (~) path, returned only by the GetTablePath override.
        /// </summary>
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Responsáveis Processo.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        public IEnumerable<ResponsibleProcess> FindAll()
        {
            // The whole set is materialised before the Delete filter and the Name ordering are
            // applied.
            return GetAll<ResponsibleProcess>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }
        public ResponsibleProcess GetById(Guid idResponsibleProcess)
        {
            // Only active records are searched, so a flagged ID returns null like an unknown one.
            return FindAll()
                .Where(x => x.ID.Equals(idResponsibleProcess))?.FirstOrDefault();
        }

        public ResponsibleProcess GetByName(string name)
        {
            // Ordinal, case-sensitive comparison; returns the first hit in Name order or null.
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.Delete == false)?.FirstOrDefault();
        }
        public ResponsibleProcess GetByNameAndDifferenceId(string name, Guid id)
        {
            // Returns a different active record with this name; a record checked against its own
            // name and ID is skipped, giving null.
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)?.FirstOrDefault();
        }

        public IEnumerable<ResponsibleProcess> GetByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            // Distinct keeps the first occurrence in the name order it receives.
            return GetRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();
        }
        private IEnumerable<ResponsibleProcess> GetRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            GetDataTable();
            List<ResponsibleProcess> responsibleProcesses = FindAll().ToList();

            // Both outputs receive the active count: 4 rows with 1 flagged deleted give 3 and 3,
            // whatever the request holds.
            totalRecords = responsibleProcesses.Count();
            filterRecords = responsibleProcesses.Count();

            return responsibleProcesses.OrderBy(x => x.Name);
        }

        public void Create(ResponsibleProcess responsibleProcess)
        {
            // A fresh ID is set on the caller's object first, and it stays even if the duplicate
            // check below throws.
            responsibleProcess.ID = Guid.NewGuid();

            var data = FindAll().ToList();
            // Names of soft-deleted records are not compared, so such a name can be reused; the
            // comparison is exact and case-sensitive.
            if (data.Any(x => x.Name == responsibleProcess.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(responsibleProcess.Name.ToString(), "ação"));
            }

            var existingById = GetById(responsibleProcess.ID.Value);
            if (existingById != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(responsibleProcess.Name.ToString(), "ação"));

            }

            // The new row is populated before it joins the table, and CheckIn runs after the add.
            DataTable dataTable = GetDataTable();
            DataRow newRow = dataTable.NewRow();
            SetFieldsResponsibleProcess(newRow, responsibleProcess);
            dataTable.Rows.Add(newRow);
            GetDatabaseAF().CheckIn();

        }

        public void Edit(ResponsibleProcess responsibleProcess)
        {
            var data = FindAll().ToList();
            // The edited record is left out of the comparison so keeping its own name passes;
            // ID.Value throws InvalidOperationException when ID is empty.
            if (data.Any(x => x.ID != responsibleProcess.ID.Value && x.Name == responsibleProcess.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(responsibleProcess.Name.ToString(), "ação"));
            }

            DataTable dataTable = GetDataTable();
            // Inherited overload that locates the entity's row; the mapper then rewrites all of
            // its fields in place.
            DataRow dataRow = GetById(dataTable, responsibleProcess, GetTableXML());
            ResponsibleProcessMapper.ResponsibleProcessToRow(responsibleProcess, GetTableXML(), dataRow);
            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid responsibleProcessId)
        {
            DataTable dataTable = GetDataTable();
            // GetById returns null for a missing or already deleted ID, which is reported as not
            // found.
            ResponsibleProcess responsibleProcess = GetById(responsibleProcessId) ?? throw new ItemNotFoundException(MessageException.NotFound(responsibleProcessId, "responsável"));
            // The flag is set on the loaded entity and the full entity is mapped back to its row,
            // so the row remains and FindAll skips it from then on.
            responsibleProcess.Delete = true;
            DataRow dataRow = GetById(dataTable, responsibleProcess, GetTableXML());
            ResponsibleProcessMapper.ResponsibleProcessToRow(responsibleProcess, GetTableXML(), dataRow);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Called by Create to fill a new row according to the current TableXML layout.
        /// </summary>
        private void SetFieldsResponsibleProcess(DataRow responsibleProcessRow, ResponsibleProcess responsibleProcess)
        {
            TableXML tableXML = GetTableXML();
            ResponsibleProcessMapper.ResponsibleProcessToRow(responsibleProcess, tableXML, responsibleProcessRow);
        }
    }
}
