using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps Acao to and from rows; every TableXML column's Mapper must name a public Acao property,
    /// or NotFoundException is thrown.
    /// </summary>
    public class ActionMapper
    {
        /// <summary>
        /// Get a action through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Acao RowToAction(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Acao>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the action object
        /// </summary>
        /// <param name="action"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow ActionToRow(Acao action, TableXML table, DataRow newRow)
        {
            // Returns newRow itself, filled in place.
            return ObjectMapper.MapperObjectToTable(action, table, newRow);
        }
    }
}
