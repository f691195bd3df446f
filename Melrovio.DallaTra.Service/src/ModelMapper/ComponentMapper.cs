using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps Component to and from rows; every TableXML column's Mapper must match a public
    /// Component property, else NotFoundException.
    /// </summary>
    public class ComponentMapper
    {
        /// <summary>
        /// Get a object Component through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Component RowToComponent(DataRow filterRow, TableXML table)
        {
            // DBNull cells become null; unlisted properties keep their defaults.
            return ObjectMapper.MapperTableToObject<Component>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the Component object
        /// </summary>
        /// <param name="component"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow ComponentToRow(Component component, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(component, table, newRow);
        }
    }
}
