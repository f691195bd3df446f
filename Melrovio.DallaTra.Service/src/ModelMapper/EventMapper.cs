using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class EventMapper
    {
        /// <summary>
        /// Responsible for mapping an object through the line of TableEvent
        /// </summary>
        /// <param name="filterRow"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static Event RowToEvent(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Event>(filterRow, table);
        }


        /// <summary>
        /// Responsible for mapping a line of TableEvent
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow EventToRow(Event obj, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(obj, table, newRow);
        }
    }
}
