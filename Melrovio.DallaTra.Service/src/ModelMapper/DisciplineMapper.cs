using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class DisciplineMapper
    {
        /// <summary>
        /// Get a disciplina through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Discipline RowToDiscipline(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<Discipline>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the disciplina object
        /// </summary>
        /// <param name="discipline"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow DisciplineToRow(Discipline discipline, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(discipline, table, newRow);
        }
    }
}
