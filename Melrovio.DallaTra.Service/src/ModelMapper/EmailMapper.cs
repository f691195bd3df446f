using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class EmailMapper
    {
        /// <summary>
        /// Get a Email through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Email RowToEmail(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Email>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the Email object
        /// </summary>
        /// <param name="email"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow EmailToRow(Email email, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(email, table, newRow);
        }
    }
}
