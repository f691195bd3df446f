/*
 * Does for SystemBalance what the other row mappers do: it reads an object from a DataRow and
 * produces a row from an object, with ObjectMapper and the TableXML description doing the actual
 * field mapping.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SystemBalanceMapper
    {
        public static SystemBalance RowToSystemBalance(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<SystemBalance>(filterRow, table);
        }

        public static DataRow SystemBalanceToRow(SystemBalance systemBalance, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(systemBalance, table, newRow);
        }
    }
}
