using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class CauseDirectMapper
    {
        /// <summary>
        /// Get a cause through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static CauseDirect RowToCauseDirect(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<CauseDirect>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the cause object
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow CauseDirectToRow(CauseDirect cause, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(cause, table, newRow);
        }
    }
}
