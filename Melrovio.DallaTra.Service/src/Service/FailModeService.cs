/*
 * Manages failure modes held as rows of an XML-described table. FindAll loads all rows as
 * FailMode, hides those flagged Delete and sorts by name, and every lookup filters that list.
 * Uniqueness is by the pair of name and TypeEquipment, checked in Create and Edit directly against
 * FindAll rather than through GetByName. Writes fill a DataRow through FailModeMapper and then
 * call CheckIn on the object from GetDatabaseAF.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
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

    public class FailModeService : TableService, IFailModeService
    {
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Modo de Falha.xml";

        #region Methods

        #region Private Methods

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        #endregion Private Methods

        #region Public Methods
        public IEnumerable<FailMode> FindAll()
        {
            // Deleted rows are dropped here, so no caller of FindAll or of the lookups built on it
            // sees a soft-deleted failure mode.
            return GetAll<FailMode>().ToList()
                         .Where(x => x.Delete == false)
                         .OrderBy(x => x.Name);
        }
        public FailMode GetById(Guid idFailMode)
        {
            return FindAll()
                    .Where(x => x.ID.Equals(idFailMode))
                    .FirstOrDefault();
        }

        public FailMode GetByName(string name)
        {
            // The name match is exact and case-sensitive.
            var failModeResult = FindAll()
                .Where(x => x.Name.Equals(name) && x.Delete == false);

            return failModeResult == null ?
                                      null :
                                      failModeResult.FirstOrDefault();
        }

        public FailMode GetByNameAndDifferenceId(string name, Guid id)
        {
            // Checks the name alone, without TypeEquipment, so it is stricter than the
            // name-and-type rule that Create and Edit apply.
            return FindAll()
                  .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)
                  .FirstOrDefault();
        }

        public void Create(FailMode failMode)
        {
            // The new ID is set before the checks, so the caller's object keeps it even if a check
            // throws.
            failMode.ID = Guid.NewGuid();

            // A name may repeat across equipment types: "Leak" for two different TypeEquipment
            // values is allowed, but a second "Leak" with the same TypeEquipment throws.
            if (FindAll().ToList().Any(x => x.Name == failMode.Name && x.TypeEquipment == failMode.TypeEquipment))
            {
                throw new ExistingEntityByIdException( MessageException.ExistingEntityByNameAndTypeEquip(failMode.Name.ToString(), "Modo de Falha"));
            }

            if (GetById(failMode.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(failMode.Name.ToString(), "Modo de Falha"));
            }

            var tableFailMode = GetDataTable();
            // The row is detached until Rows.Add, so it is filled by the mapper before it is added
            // to the table.
            var failModeRow = tableFailMode.NewRow();

            SetFieldsFailMode(failModeRow, failMode);

            tableFailMode.Rows.Add(failModeRow);
            GetDatabaseAF().CheckIn();
        }

        public void Edit(FailMode failMode)
        {
            // Excluding the edited record's own ID lets it keep its current name and type.
            // ID.Value throws if the incoming FailMode has no ID.
            if (FindAll().ToList().Any(x => x.ID != failMode.ID.Value && x.Name == failMode.Name && x.TypeEquipment == failMode.TypeEquipment))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(failMode.Name.ToString(), "Modo de Falha"));
            }

            DataTable table = GetDataTable();
            // The existing row is located through the base-class GetById overload, using this
            // instance's table XML.
            DataRow row = GetById(table, failMode, GetTableXML());

            FailModeMapper.FailModeToRow(failMode, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Soft delete: the row is kept with Delete set to true. An unknown or already deleted ID
        /// gives null from GetById and is reported as not found.
        /// </summary>
        public void Delete(Guid failModeId)
        {
            DataTable table = GetDataTable();

            var failMode = GetById(failModeId) ?? throw new ItemNotFoundException(MessageException.NotFound(failModeId, "modo de falha"));
            failMode.Delete = true;

            // The same mapper as Edit writes the row, so all mapped fields of the loaded failure
            // mode are rewritten along with the Delete flag.
            DataRow row = GetById(table, failMode,
                                GetTableXML());

            FailModeMapper.FailModeToRow(failMode, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsFailMode(DataRow failModeRow, FailMode failMode)
        {
            // A separate FailModeService instance is built only to read the table XML, whereas
            // Edit and Delete use GetTableXML on the current instance.
            var failModeXML = new FailModeService().GetTableXML();

            FailModeMapper.FailModeToRow(failMode, failModeXML, failModeRow);
        }

        #endregion Public Methods
        #endregion Methods
    }
}
