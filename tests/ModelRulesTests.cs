/*
 * Tests the mappers that copy an Area to and from a DataRow using a TableXML description. AreaXml
 * pairs each column name with the Area property named in Mapper. AreaTable builds a matching empty
 * table whose NewRow feeds the mappers. One test round-trips an Area. The other checks that a null
 * property becomes DBNull and maps back to null, and that a Mapper naming no Area property raises
 * NotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// Column names and types must match AreaTable; Mapper gives the Area property for each
        /// column.
        /// </summary>
        private static TableXML AreaXml() => new TableXML
        {
            Name = "SGP Hidrato - Área",
            Columns = new List<ColumnXML>
            {
                new ColumnXML { Name = "ID", Type = typeof(Guid), Mapper = "ID", PrimaryKey = "true" },
                new ColumnXML { Name = "Nome", Type = typeof(string), Mapper = "Name", PrimaryKey = "false" },
                new ColumnXML { Name = "Deletado", Type = typeof(bool), Mapper = "Delete", PrimaryKey = "false" },
                new ColumnXML { Name = "ID_Linha", Type = typeof(Guid), Mapper = "LineId", PrimaryKey = "false" }
            }
        };

        private static DataTable AreaTable()
        {
            var t = new DataTable();
            t.Columns.Add("ID", typeof(Guid));
            t.Columns.Add("Nome", typeof(string));
            t.Columns.Add("Deletado", typeof(bool));
            t.Columns.Add("ID_Linha", typeof(Guid));
            return t;
        }

        [Fact]
        public void Mapper_RoundTripsRowsAndModels()
        {
            var area = new Area { ID = Guid.NewGuid(), Name = "Área A", Delete = false, LineId = Guid.NewGuid() };
            var table = AreaTable();
            var row = AreaMapper.AreaToRow(area, AreaXml(), table.NewRow());
            var back = AreaMapper.RowToArea(row, AreaXml());
            Assert.Equal(area.ID, back.ID);
            Assert.Equal("Área A", back.Name);
            Assert.Equal(area.LineId, back.LineId);
        }

        [Fact]
        public void Mapper_NullAndDBNullMeetAndUnknownPropertyFails()
        {
            var table = AreaTable();
            var row = ObjectMapper.MapperObjectToTable(new Area { ID = Guid.NewGuid() }, AreaXml(), table.NewRow());
            Assert.True(row.IsNull("Nome"));
            Assert.Null(AreaMapper.RowToArea(row, AreaXml()).Name);

            var xml = AreaXml();
            // Nome is a column name, not an Area property, so reading by it cannot find a
            // property.
            xml.Columns[1].Mapper = "Nome";
            Assert.Throws<NotFoundException>(() => AreaMapper.RowToArea(row, xml));
        }
    }
}
