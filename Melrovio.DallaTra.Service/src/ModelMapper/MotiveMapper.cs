/*
 * Maps a Motive to and from a DataRow; both directions call ObjectMapper with the TableXML layout,
 * and MotiveToRow returns whatever row ObjectMapper gives back for the caller's newRow.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class MotiveMapper
    {
        public static Motive RowToMotive(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Motive>(filterRow, table);
        }

        public static DataRow MotiveToRow(Motive motive, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(motive, table, newRow);
        }
    }
}
