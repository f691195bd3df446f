/*
 * Manages cause records kept in an AF table described by an XML file, with lookups, create, edit
 * and soft delete. Every method reads through FindAll, which hides records flagged as deleted.
 * Every write locates or builds a DataRow, fills it through CauseMapper, then checks the AF
 * database in so the change is committed.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Configuration.ModelsConfig;

namespace Melrovio.DallaTra.Service
{
    public class CauseService : TableService, ICauseService
    {
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Causa.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        public IEnumerable<Cause> FindAll()
        {
            // GetAll is materialized once, and the deleted filter and name ordering then run over
            // that list, so deleted causes are invisible to every lookup below.
            return GetAll<Cause>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }

        public Cause GetById(Guid idCause)
        {
            return FindAll().Where(x => x.ID.Equals(idCause)).FirstOrDefault();
        }

        public Cause GetByName(string name)
        {
            var causeResult = FindAll().Where(x => x.Name.Equals(name) && x.Delete == false);
            if (causeResult == null) return null;
            else
            {
                return causeResult.FirstOrDefault();
            }
        }

        public Cause GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
        }

        public void Create(Cause cause)
        {
            cause.ID = Guid.NewGuid();
            // Names must be unique among live causes only; a soft-deleted cause's name can be
            // reused because FindAll skips it.
            if (FindAll().ToList().Any(x => x.Name == cause.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(cause.Name.ToString(), "causa"));
            }
            if (GetById(cause.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(cause.Name.ToString(), "causa"));
            }

            // NewRow takes the table's schema, but the row joins the table only after the mapper
            // has filled it.
            var causeTable = GetDataTable();
            DataRow causeRow = causeTable.NewRow();
            SetFieldsCause(causeRow, cause);
            causeTable.Rows.Add(causeRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(Cause cause)
        {
            // Excluding the cause's own ID lets it keep its current name; another live cause with
            // that name is a conflict.
            if (FindAll().ToList().Any(x => x.ID != cause.ID.Value && x.Name == cause.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(cause.Name.ToString(), "causa"));
            }

            DataTable causeTable = GetDataTable();

            DataRow causeRow = GetById(causeTable, cause, new CauseService().GetTableXML());
            CauseMapper.CauseToRow(cause, GetTableXML(), causeRow);

            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid causeId)
        {
            DataTable causeTable = GetDataTable();
            Cause cause = GetById(causeId);

            // Deletion is only a flag: the row stays in the table and is rewritten with Delete
            // set, so FindAll stops returning it.
            cause.Delete = true;

            DataRow causeRow = GetById(causeTable, cause, new CauseService().GetTableXML());
            CauseMapper.CauseToRow(cause, GetTableXML(), causeRow);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsCause(DataRow causeRow, Cause cause)
        {
            TableXML causeTableXML = new CauseService().GetTableXML();
            CauseMapper.CauseToRow(cause, causeTableXML, causeRow);
        }
    }
}
