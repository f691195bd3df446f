/*
 * Converts TypeEquipment to and from DataRow; because the class derives from ObjectMapper, it
 * calls MapperTableToObject and MapperObjectToTable without qualification, where the other mappers
 * prefix the class name.
 */
using System.Data;

using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class TypeEquipmentMapper : ObjectMapper
    {
        public static TypeEquipment RowToTypeEquipment(DataRow filterRow, TableXML table)
        {
            return MapperTableToObject<TypeEquipment>(filterRow, table);
        }

        public static DataRow TypeEquipmentToRow(TypeEquipment typeEquipment, TableXML table, DataRow newRow)
        {
            return MapperObjectToTable(typeEquipment, table, newRow);
        }
        
    }
}
