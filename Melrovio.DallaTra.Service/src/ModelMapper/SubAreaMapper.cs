/*
 * Converts between DataRow and SubArea in both directions; the field mapping belongs entirely to
 * ObjectMapper and is driven by the TableXML argument, and SubAreaToRow returns the row that
 * ObjectMapper produces.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SubAreaMapper
    {
        public static SubArea RowToSubArea(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<SubArea>(filterRow, table);
        }

        public static DataRow SubAreaToRow(SubArea subArea, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(subArea, table, newRow);
        }
    }
}
