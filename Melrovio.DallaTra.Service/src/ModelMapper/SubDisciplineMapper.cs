/*
 * Pairs SubDiscipline with DataRow conversion: RowToSubDiscipline builds an object from a filtered
 * row, and SubDisciplineToRow passes an object and a supplied row to ObjectMapper and returns its
 * result.
 */
using System.Data;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SubDisciplineMapper
    {
        public static SubDiscipline RowToSubDiscipline(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<SubDiscipline>(filterRow, table);
        }

        public static DataRow SubDisciplineToRow(SubDiscipline subDiscipline, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(subDiscipline, table, newRow);
        }
    }
}
