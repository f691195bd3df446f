using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps Cause to and from rows; a TableXML column whose Mapper names no public Cause property
    /// makes either direction throw NotFoundException.
    /// </summary>
    public class CauseMapper
    {
        /// <summary>
        /// Get a cause through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Cause RowToCause(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Cause>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the cause object
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow CauseToRow(Cause cause, TableXML table, DataRow newRow)
        {
            // Null properties are written as DBNull.
            return ObjectMapper.MapperObjectToTable(cause, table, newRow);
        }
    }
}
