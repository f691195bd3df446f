using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class CauseRootMapper
    {
        /// <summary>
        /// Get a cause through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static CauseRoot RowToCauseRoot(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<CauseRoot>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the cause object
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow CauseRootToRow(CauseRoot cause, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(cause, table, newRow);
        }
    }
}
