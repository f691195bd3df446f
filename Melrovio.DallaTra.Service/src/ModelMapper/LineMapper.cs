/*
 * Converts a DataRow into a Line and a Line back into a row, handing all matching of columns to
 * properties to ObjectMapper under the given TableXML description.
 */
using System.Data;

using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class LineMapper
    {

        public static Line RowToLine(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Line>(filterRow, table);
        }

        public static DataRow LineToRow(Line line, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(line, table, newRow);
        }
    }
}
