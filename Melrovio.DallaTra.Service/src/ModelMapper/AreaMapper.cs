using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class AreaMapper
    {
        /// <summary>
        ///  Responsible for mapping the Area line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static Area RowToArea(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Area>(filterRow, table);
        }

        /// <summary>
        ///  Responsible for mapping a line of Area
        /// </summary>
        /// <param name="area"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow AreaToRow(Area area, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(area, table, newRow);
        }
    }
}
