using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps FailMode to and from rows; each TableXML column must name, through its Mapper, a public
    /// FailMode property, or NotFoundException follows.
    /// </summary>
    public class FailModeMapper
    {
        /// <summary>
        /// Get a failMode through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static FailMode RowToFailMode(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<FailMode>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the failMode object
        /// </summary>
        /// <param name="failMode"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow FailModeToRow(FailMode failMode, TableXML table, DataRow newRow)
        {
            // Writes into newRow and returns it.
            return ObjectMapper.MapperObjectToTable(failMode, table, newRow);
        }
    }
}
