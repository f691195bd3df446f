using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps ResponsibleProcess to and from rows; TableXML columns are matched to public properties
    /// by Mapper name, and any mismatch throws NotFoundException.
    /// </summary>
    public class ResponsibleProcessMapper
    {
        /// <summary>
        /// Get a responsibleProcess through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static ResponsibleProcess RowToResponsibleProcess(DataRow filterRow, TableXML table)
        {
            // Cell values are not converted, so column and property types must match.
            return ObjectMapper.MapperTableToObject<ResponsibleProcess>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the responsibleProcess object
        /// </summary>
        /// <param name="responsibleProcess"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow ResponsibleProcessToRow(ResponsibleProcess responsibleProcess, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(responsibleProcess, table, newRow);
        }
    }
}
