/*
 * Two static bridges between DataRow and ScheduledStop; each passes its arguments straight to
 * ObjectMapper, so the rules for mapping columns to properties live there and in the TableXML
 * table passed in.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class ScheduledStopMapper
    {
        public static ScheduledStop RowToScheduledStop(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<ScheduledStop>(filterRow, table);
        }

        public static DataRow ScheduledStopToRow(ScheduledStop scheduledStop, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(scheduledStop, table, newRow);
        }
    }
}
