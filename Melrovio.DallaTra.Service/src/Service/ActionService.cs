/*
 * Reads and writes the action table in the AF database through the inherited TableService helpers.
 * Every read loads all rows as Acao objects, drops those flagged as deleted and sorts by name.
 * Create, Edit and Delete check the name or locate the row, write fields through ActionMapper and
 * then check in the AF database. A deleted action stays in the table but is hidden from every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;

namespace Melrovio.DallaTra.Service.Service
{
    public class ActionService : TableService, IActionService, ITableBase<Acao>
    {
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Ação.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        #region FindAll

        public IEnumerable<Acao> FindAll()
        {
            // The full list is materialised before filtering, so every lookup below reloads and
            // scans all rows.
            return GetAll<Acao>()
                .ToList()
                .Where(x => x.Delete == false)
                .OrderBy(x => x.Name);
        }

        #endregion

        #region GetById

        public Acao GetById(Guid idAction)
        {
            return FindAll()
                .Where(x => x.ID.Equals(idAction))
                .FirstOrDefault();
        }

        #endregion

        public Acao GetByName(string name)
        {
            // Name comparison is ordinal and case-sensitive, so "Valve" and "valve" count as
            // different actions.
            var actionResult = FindAll()
                .Where(x => x.Name.Equals(name) && x.Delete == false);

            return actionResult == null ? null : actionResult.FirstOrDefault();
        }

        public Acao GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)
                .FirstOrDefault();
        }

        #region GetByRequestOld

        public IEnumerable<Acao> GetByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            return GetRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();
        }

        private IEnumerable<Acao> GetRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            DataTable dataTable = GetDataTable();
            List<Acao> actions = FindAll().ToList();

            // Both counts equal the number of non-deleted actions, e.g. 12 stored rows with 2
            // deleted give 10 for each.
            totalRecords = actions.Count();
            filterRecords = actions.Count();

            return actions.OrderBy(x => x.Name);
        }

        #endregion

        public void Create(Acao action)
        {
            action.ID = Guid.NewGuid();
            // The name test runs only against non-deleted actions, so a deleted action's name can
            // be reused by a new one.
            if (FindAll().ToList().Any(x => x.Name == action.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(action.Name.ToString(), "ação"));
            }
            if (GetById(action.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(action.Name.ToString(), "ação"));
            }
            DataTable table = GetDataTable();
            DataRow tableNewRow = table.NewRow();
            SetFieldsAction(tableNewRow, action);
            table.Rows.Add(tableNewRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(Acao action)
        {
            // The action's own id is excluded, so keeping its current name passes; Value throws if
            // the incoming action has no id.
            if (FindAll().ToList().Any(x => x.ID != action.ID.Value && x.Name == action.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(action.Name.ToString(), "ação"));
            }

            DataTable table = GetDataTable();
            DataRow tableRow = GetById(table, action, GetTableXML());
            ActionMapper.ActionToRow(action, GetTableXML(), tableRow);

            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid actionId)
        {
            DataTable table = GetDataTable();
            // The id must match a non-deleted action, because GetById returns null otherwise and
            // the next line dereferences it.
            Acao action = GetById(actionId);
            // Soft delete: the flag is written back into the row, and FindAll filters the action
            // out afterwards.
            action.Delete = true;
            DataRow tableRow = GetById(table, action, GetTableXML());
            ActionMapper.ActionToRow(action, GetTableXML(), tableRow);


            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsAction(DataRow actionRow, Acao action)
        {
            var xmlGeneral = GetTableXML();
            ActionMapper.ActionToRow(action, xmlGeneral, actionRow);
        }
    }
}
