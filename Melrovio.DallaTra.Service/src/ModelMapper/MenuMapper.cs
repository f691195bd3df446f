using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class MenuMapper
    {
        /// <summary>
        /// Get a menu through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static MenuAF RowToMenu(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<MenuAF>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the menu object
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow MenuToRow(MenuAF menu, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(menu, table, newRow);
        }
    }
}
