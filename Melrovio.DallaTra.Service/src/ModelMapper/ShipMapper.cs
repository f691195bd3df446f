/*
 * Maps rows to Ship objects and back through ObjectMapper and the TableXML layout; Ship is taken
 * from Portal.Model rather than its TableModel sub-namespace.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class ShipMapper
    {
        public static Ship RowToShip(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Ship>(filterRow, table);
        }

        public static DataRow ShipToRow(Ship ship, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(ship, table, newRow);
        }
    }
}
