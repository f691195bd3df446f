/*
 * Keeps maintenance responsibles as rows of a table reached through the inherited TableService
 * members. Every read goes through FindAll, which loads all records, drops those flagged Delete
 * and sorts by Name, and the lookups, the paged entry point and the duplicate-name checks build on
 * it. Create, Edit and Delete each take the DataTable, write the whole entity into a row through
 * ResponsibleMaintenanceMapper with the current TableXML, then call CheckIn on the AF database.
 * Deletion only sets a flag, so removed records stay in the table but disappear from every read
 * here.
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
    public class ResponsibleMaintenanceService : TableService, IResponsibleMaintenanceService
    {
        /// <summary>
        /// Application-relative (~) path, exposed only through the GetTablePath override.
        /// </summary>
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Responsáveis Manutenção.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }
        public IEnumerable<ResponsibleMaintenance> FindAll()
        {
            // Materialises every record before filtering, keeps those with Delete false and orders
            // by Name, so soft-deleted rows never reach any lookup in this class.
            return GetAll<ResponsibleMaintenance>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }
        public ResponsibleMaintenance GetById(Guid idResponsibleMaintenance)
        {
            // Searches active records only, so a deleted ID yields null just as an unknown one
            // does.
            return FindAll()
                .Where(x => x.ID.Equals(idResponsibleMaintenance))?.FirstOrDefault();
        }

        public ResponsibleMaintenance GetByName(string name)
        {
            // string.Equals is ordinal and case-sensitive here: "Ana" does not match "ana". The
            // first match in Name order comes back, or null.
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.Delete == false)?.FirstOrDefault();
        }
        public ResponsibleMaintenance GetByNameAndDifferenceId(string name, Guid id)
        {
            // Looks for a different active record with the same name; when record A is checked
            // against its own name and ID, A is skipped and null is returned.
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)?.FirstOrDefault();
        }

        public IEnumerable<ResponsibleMaintenance> GetByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            // Distinct and ToList run over the name-ordered list, so the result keeps that order.
            return GetRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();
        }
        private IEnumerable<ResponsibleMaintenance> GetRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            GetDataTable();
            List<ResponsibleMaintenance> responsibleMaintenances = FindAll().ToList();

            // Both counts get the number of active records: 7 rows with 2 flagged deleted give 5
            // and 5, and the request does not narrow the list.
            totalRecords = responsibleMaintenances.Count();
            filterRecords = responsibleMaintenances.Count();

            return responsibleMaintenances.OrderBy(x => x.Name);
        }

        public void Create(ResponsibleMaintenance responsibleMaintenance)
        {
            // The ID is assigned before the checks, so the caller's object carries a new ID even
            // when a duplicate name makes the call throw.
            responsibleMaintenance.ID = Guid.NewGuid();

            var data = FindAll().ToList();
            // Only active records are compared, so the name of a soft-deleted record can be taken
            // again; the match is exact and case-sensitive.
            if (data.Any(x => x.Name == responsibleMaintenance.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(responsibleMaintenance.Name.ToString(), "ação"));
            }

            var existingById = GetById(responsibleMaintenance.ID.Value);
            if (existingById != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(responsibleMaintenance.Name.ToString(), "ação"));

            }

            // The row is filled through the mapper before it is added to the table, and CheckIn
            // follows the add.
            DataTable dataTable = GetDataTable();
            DataRow newRow = dataTable.NewRow();
            SetFieldsResponsibleMaintenance(newRow, responsibleMaintenance);
            dataTable.Rows.Add(newRow);
            GetDatabaseAF().CheckIn();

        }

        public void Edit(ResponsibleMaintenance responsibleMaintenance)
        {
            var data = FindAll().ToList();
            // Excluding the record's own ID lets it be saved with an unchanged name; ID must hold
            // a value, as .Value on an empty nullable Guid throws InvalidOperationException.
            if (data.Any(x => x.ID != responsibleMaintenance.ID.Value && x.Name == responsibleMaintenance.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(responsibleMaintenance.Name.ToString(), "ação"));
            }

            DataTable dataTable = GetDataTable();
            // Inherited overload that finds this entity's row in the table; the mapper then
            // overwrites that row in place with every field of the entity.
            DataRow dataRow = GetById(dataTable, responsibleMaintenance, GetTableXML());
            ResponsibleMaintenanceMapper.ResponsibleMaintenanceToRow(responsibleMaintenance , GetTableXML(), dataRow);
            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid responsibleMaintenanceId)
        {
            DataTable dataTable = GetDataTable();
            ResponsibleMaintenance responsibleMaintenance = GetById(responsibleMaintenanceId);
            // Soft delete: the flag is set on the loaded entity and the whole entity is written
            // back to its row, so the row remains and FindAll filters it out afterwards.
            responsibleMaintenance.Delete = true;
            DataRow dataRow = GetById(dataTable, responsibleMaintenance, GetTableXML());
            ResponsibleMaintenanceMapper.ResponsibleMaintenanceToRow(responsibleMaintenance, GetTableXML(), dataRow);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Used by Create to fill a fresh row according to the current TableXML layout.
        /// </summary>
        private void SetFieldsResponsibleMaintenance(DataRow responsibleMaintenanceRow, ResponsibleMaintenance responsibleMaintenance)
        {
            TableXML tableXML = GetTableXML();
             ResponsibleMaintenanceMapper.ResponsibleMaintenanceToRow(responsibleMaintenance, tableXML, responsibleMaintenanceRow);
        }
    }
}
