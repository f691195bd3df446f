/*
 * Manages disciplines stored in the table that the inherited TableService members load, with
 * GetTablePath supplying the XML path. Reads map rows to Discipline objects through GetAll, and
 * FindAll drops soft-deleted entries, so every lookup here sees only live disciplines. Writes load
 * the DataTable, let DisciplineMapper copy a Discipline into a DataRow, and then call CheckIn on
 * the AF database to commit the change. Create and Edit reject a name already used by another live
 * discipline. Delete is soft: it sets the Delete flag and writes the row back instead of removing
 * it.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service
{
    public class DisciplineService : TableService, IDisciplineService
    {
        private readonly String nameFileXML = "~/TabelasXML/SGP Hidrato - Disciplina.xml";

        public override String GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        public IEnumerable<Discipline> FindAll()
        {
            var disciplines = GetAll<Discipline>().ToList();

            // The result is ordered by Name with the default string comparer. Because deleted
            // entries are excluded here, GetById, GetByName and GetByNameAndDifferenceId never
            // return a deleted discipline.
            return disciplines.Where(x => x.Delete == false).OrderBy(x => x.Name);

        }

        public Discipline GetById(Guid idDiscipline)
        {
            // Returns null when no live discipline has this id, including when the id belongs to a
            // deleted one.
            return FindAll().Where(x => x.ID.Equals(idDiscipline)).FirstOrDefault();
        }

        public Discipline GetByName(string name)
        {
            // string.Equals is an exact, case-sensitive match, so "Civil" and "civil" count as
            // different names.
            return FindAll().Where(x => x.Name.Equals(name) && x.Delete == false).FirstOrDefault();
        }

        public Discipline GetByNameAndDifferenceId(string name, Guid id)
        {
            // Skips the discipline with the given id, so an edit that keeps its own name passes
            // this check.
            return FindAll().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
        }

        public void Create(Discipline discipline)
        {
            // The id is assigned before the checks, so any ID already on the input is overwritten.
            discipline.ID = Guid.NewGuid();

            if (GetByName(discipline.Name) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(discipline.Name.ToString(), "disciplina"));

            }

            if (GetById(discipline.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(discipline.Name.ToString(), "disciplina"));

            }


            var disciplineDataTable = GetDataTable();

            DataRow row = disciplineDataTable.NewRow();

            SetFieldsDiscipline(row, discipline);

            disciplineDataTable.Rows.Add(row);

            // CheckIn commits the new row. Without it, the addition stays only in the local table.
            GetDatabaseAF().CheckIn();

        }

        public void Edit(Discipline discipline)
        {
            if (GetByNameAndDifferenceId(discipline.Name, discipline.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(discipline.Name.ToString(), "disciplina"));
            }

            DataTable disciplineTable = GetDataTable();

            // Finds the existing row for this discipline in the freshly loaded table, and the
            // mapper then overwrites that row's fields in place.
            DataRow disciplineRow = GetById(disciplineTable, discipline, new DisciplineService().GetTableXML());

            DisciplineMapper.DisciplineToRow(discipline, GetTableXML(), disciplineRow);

            GetDatabaseAF().CheckIn();

        }

        public void Delete(Guid disciplineId)
        {
            DataTable disciplineTable = GetDataTable();

            // disciplineId must belong to a live discipline. Otherwise GetById returns null and
            // the next line throws a NullReferenceException.
            Discipline discipline = GetById(disciplineId);
            discipline.Delete = true;
            DataRow disciplineRow = GetById(disciplineTable, discipline, new DisciplineService().GetTableXML());

            DisciplineMapper.DisciplineToRow(discipline, GetTableXML(), disciplineRow);

            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsDiscipline(DataRow disciplineRow, Discipline discipline)
        {
            var tableXML = new DisciplineService().GetTableXML();

            DisciplineMapper.DisciplineToRow(discipline, tableXML, disciplineRow);
        }


    }
}
