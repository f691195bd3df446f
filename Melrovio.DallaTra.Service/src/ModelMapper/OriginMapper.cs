using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class OriginMapper
    {
        /// <summary>
        /// Get a object Origin through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Origin RowToOrigin(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Origin>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the Origin object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow OriginToRow(Origin obj, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(obj, table, newRow);
        }
    }
}
