/*
 * Manages motive records in an AF table described by an XML file, following the same path as the
 * cause service. FindAll drops soft-deleted rows, and writes go through MotiveMapper into a
 * DataRow and end with an AF database check-in. GetOrCreateByName builds on GetByName and Create
 * to return an existing motive or add one tied to an area.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrovio.DallaTra.Service
{
    public class MotiveService : TableService, IMotiveService
    {
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Motivo.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        public IEnumerable<Motive> FindAll()
        {
            // Soft-deleted motives are filtered here once, after GetAll is copied to a list, so
            // all lookups and duplicate checks see only live records ordered by name.
            return GetAll<Motive>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }

        public Motive GetById(Guid idMotive)
        {
            return FindAll().Where(x => x.ID.Equals(idMotive)).FirstOrDefault();
        }

        public Motive GetByName(string name)
        {
            var motiveResult = FindAll().Where(x => x.Name.Equals(name) && x.Delete == false);
            if (motiveResult == null) return null;
            else
            {
                return motiveResult.FirstOrDefault();
            }
        }

        public Motive GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
        }

        public void Create(Motive motive)
        {
            motive.ID = Guid.NewGuid();
            // Duplicate names are checked only against live motives, so the name of a deleted
            // motive is free to reuse.
            if (FindAll().ToList().Any(x => x.Name == motive.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(motive.Name.ToString(), "causa"));
            }
            if (GetById(motive.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(motive.Name.ToString(), "causa"));
            }

            var motiveTable = GetDataTable();
            DataRow motiveRow = motiveTable.NewRow();
            SetFieldsMotive(motiveRow, motive);
            motiveTable.Rows.Add(motiveRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(Motive motive)
        {
            // The motive's own ID is excluded so that saving without renaming passes, while
            // matching another live motive's name throws.
            if (FindAll().ToList().Any(x => x.ID != motive.ID.Value && x.Name == motive.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(motive.Name.ToString(), "causa"));
            }

            DataTable motiveTable = GetDataTable();

            DataRow motiveRow = GetById(motiveTable, motive, new MotiveService().GetTableXML());
            MotiveMapper.MotiveToRow(motive, GetTableXML(), motiveRow);

            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid motiveId)
        {
            DataTable motiveTable = GetDataTable();
            Motive motive = GetById(motiveId);

            // The row is kept and rewritten with the flag set, which hides the motive from FindAll
            // rather than removing it.
            motive.Delete = true;

            DataRow motiveRow = GetById(motiveTable, motive, new MotiveService().GetTableXML());
            MotiveMapper.MotiveToRow(motive, GetTableXML(), motiveRow);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsMotive(DataRow motiveRow, Motive motive)
        {
            TableXML motiveTableXML = new MotiveService().GetTableXML();
            MotiveMapper.MotiveToRow(motive, motiveTableXML, motiveRow);
        }

        public Motive GetOrCreateByName(string name, Guid areaId)
        {
            // Null, empty or whitespace names yield null without touching the table.
            if (String.IsNullOrWhiteSpace(name)) return null;
            Motive motive = GetByName(name);
            if (motive == null)
            {
                // Only Name and AreaId are set here; Create assigns the ID and writes the row.
                Motive newMotive = new Motive();
                newMotive.Name = name;
                newMotive.AreaId = areaId;
                Create(newMotive);
                // The motive is read back by name so the caller gets the record as stored after
                // check-in.
                return GetByName(name);
            }
            else
                return motive;
        }
    }
}
