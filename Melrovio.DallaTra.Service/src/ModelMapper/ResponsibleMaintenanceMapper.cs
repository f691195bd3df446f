using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps ResponsibleMaintenance to and from rows; every TableXML column's Mapper must name a
    /// public ResponsibleMaintenance property, or NotFoundException is thrown.
    /// </summary>
    public class ResponsibleMaintenanceMapper
    {
        /// <summary>
        /// Get a responsibleMaintenance through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static ResponsibleMaintenance RowToResponsibleMaintenance(DataRow filterRow, TableXML table)
        {
            return ObjectMapper.MapperTableToObject<ResponsibleMaintenance>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the responsibleMaintenance object
        /// </summary>
        /// <param name="responsibleMaintenance"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow ResponsibleMaintenanceToRow(ResponsibleMaintenance responsibleMaintenance, TableXML table, DataRow newRow)
        {
            // Fills newRow in place and returns it without adding it to a table.
            return ObjectMapper.MapperObjectToTable(responsibleMaintenance, table, newRow);
        }
    }
}
