/*
 * Keeps lines in an AF table whose layout is described by an XML file, using soft deletion. Reads
 * go through FindAll, which drops rows flagged as deleted and orders the rest by name. Writes map
 * a Line onto a DataRow through LineMapper and then call CheckIn on the AF database to persist the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;

namespace Melrovio.DallaTra.Service.Service
{
    public class LineService : TableService, ILineService, ITableBase<Line>
    {
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        #region Services

        public IEnumerable<Line> FindAll()
        {
            // Calls GetAll on every use, so GetById, GetByName and GetByNameAndDifferenceId each
            // re-read the table.
            return this.GetAll<Line>().ToList().Where(x => x.Delete == false).OrderBy(x => x.Name);
        }
        
        public Line GetById(Guid idLine)
        {
            return this.FindAll().Where(x => x.ID.Equals(idLine)).FirstOrDefault();
        }

        public Line GetByName(string name)
        {
            // The name match uses string.Equals, so it is exact and case-sensitive.
            return this.FindAll().Where(x => x.Name.Equals(name) && x.Delete == false).FirstOrDefault();
        }

        public Line GetByNameAndDifferenceId(string name, Guid id)
        {
            // Used by Edit to detect another line that already holds the same name.
            return this.FindAll().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
        }

        public void Create(Line line)
        {
            // The new ID is set before the checks, so the ID check at the second test guards
            // against a collision with an existing line.
            line.ID = Guid.NewGuid();

            // Names must be unique only among non-deleted lines, so a deleted line's name can be
            // reused.
            if (GetByName(line.Name) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(line.Name.ToString(), "disciplina"));
            }

            if (GetById(line.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(line.Name.ToString(), "disciplina"));
            }

            var dataTable = GetDataTable();
            DataRow dr = dataTable.NewRow();

            this.SetFieldsLine(dr, line);
            
            dataTable.Rows.Add(dr);

            this.GetDatabaseAF().CheckIn();
        }

        public void Edit(Line line)
        {
            // Edit requires line.ID to be set, since .Value is read here and again when locating
            // the row.
            if (GetByNameAndDifferenceId(line.Name, line.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(line.Name.ToString(), "causa"));
            }

            var dataTable = this.GetDataTable();
            var lineRow = this.GetById(dataTable, line, new LineService().GetTableXML());

            LineMapper.LineToRow(line, this.GetTableXML(), lineRow);

            this.GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid lineId)
        {
            var dataTable = GetDataTable();

            // A line that is already deleted is excluded by FindAll, so deleting it again throws
            // ItemNotFoundException.
            var line = GetById(lineId) ?? throw new ItemNotFoundException(MessageException.NotFound(lineId, "linha"));

            // Soft delete: the row stays in the table with its Delete flag set, which hides it
            // from FindAll.
            line.Delete = true;

            var lineRow = this.GetById(dataTable, line, new LineService().GetTableXML());

            LineMapper.LineToRow(line, this.GetTableXML(), lineRow);

            this.GetDatabaseAF().CheckIn();
        }

        #endregion

        #region Utils

        private void SetFieldsLine(DataRow lineRow, Line line)
        {
            var lineTableXML = new LineService().GetTableXML();
            LineMapper.LineToRow(line, lineTableXML, lineRow);
        }

        #endregion

        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Linha.xml";
    }
}
