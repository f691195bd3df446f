/*
 * Reads and writes the area table in the AF database. Rows are read as Area objects, those flagged
 * as deleted are dropped, the rest are sorted by name, and every lookup filters that list. Writes
 * map an Area onto a DataRow through AreaMapper and then check in the AF database. Delete only
 * sets the deleted flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Factory;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System.Data;

namespace Melrovio.DallaTra.Service.Service
{
    public class AreaService : TableService, IAreaService, ITableBase<Area>
    {
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Área.xml";

        public override string GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        #region FindAll

        public IEnumerable<Area> FindAll()
        {
            return GetAll<Area>()
                .ToList()
                .Where(x => x.Delete == false)
                .OrderBy(x => x.Name);
        }

        #endregion

        #region GetById

        public Area GetById(Guid idArea)
        {
            return FindAll()
                .Where(x => x.ID.Equals(idArea))
                .FirstOrDefault();
        }

        #endregion

        public Area GetByName(string name)
        {
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.Delete == false)
                .FirstOrDefault();
        }

        /// <summary>
        /// Narrows the name match to one line id, while Create still rejects a repeated name
        /// regardless of line.
        /// </summary>
        public Area GetByNameAndLineId(string name, Guid lineId)
        {
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.LineId == lineId)
                .FirstOrDefault();
        }

        public Area GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll()
                .Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false)
                .FirstOrDefault();
        }

        public void Create(Area area)
        {

            area.ID = Guid.NewGuid();
            // The uniqueness test ignores deleted areas and is case-sensitive, so "Norte" is free
            // if only a deleted "Norte" or a live "norte" exists.
            if (GetByName(area.Name) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(area.Name.ToString(), "disciplina"));
            }
            if (GetById(area.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(area.Name.ToString(), "disciplina"));
            }
            DataTable table = GetDataTable();
            DataRow tableNewRow = table.NewRow();
            SetFieldsArea(tableNewRow, area);
            table.Rows.Add(tableNewRow);

            GetDatabaseAF().CheckIn();
        }

        public void Edit(Area area)
        {
            // Excluding the area's own id lets an edit keep its current name while still rejecting
            // a name held by another live area.
            if (GetByNameAndDifferenceId(area.Name, area.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(area.Name.ToString(), "causa"));
            }
            DataTable table = GetDataTable();
            // The inherited GetById overload finds the stored row for this area, which the mapper
            // overwrites in place before the check-in.
            DataRow tableRow = GetById(table, area, new AreaService().GetTableXML());
            AreaMapper.AreaToRow(area, GetTableXML(), tableRow);

            GetDatabaseAF().CheckIn();
        }

        public void Delete(Guid areaId)
        {
            DataTable table = GetDataTable();
            // The id must match a live area, because GetById returns null for unknown or already
            // deleted ids and the next line dereferences it.
            Area area = GetById(areaId);
            area.Delete = true;
            DataRow tableRow = GetById(table, area, new AreaService().GetTableXML());
            AreaMapper.AreaToRow(area, GetTableXML(), tableRow);
            GetDatabaseAF().CheckIn();
        }

        private void SetFieldsArea(DataRow areaRow, Area area)
        {
            var xmlGeneral = new AreaService().GetTableXML();
            AreaMapper.AreaToRow(area, xmlGeneral, areaRow);
        }
    }
}
