using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class PermissionMapper
    {
        /// <summary>
        /// Get a Permission through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Permission RowToPermission(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Permission>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the Permission object
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow PermissionToRow(Permission permission, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(permission, table, newRow);
        }
    }
}
