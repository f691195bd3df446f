using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class PermissionIdentityMapper
    {
        /// <summary>
        /// Get a PermissionIdentity through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static PermissionIdentity RowToPermissionIdentity(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<PermissionIdentity>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the PermissionIdentity object
        /// </summary>
        /// <param name="permissionIdentity"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow PermissionIdentityToRow(PermissionIdentity permissionIdentity, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(permissionIdentity, table, newRow);
        }
    }
}
