using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.Portal.Model;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Maps Material to and from rows using the TableXML column list; a Mapper naming no public
    /// Material property throws NotFoundException.
    /// </summary>
    public class MaterialMapper
    {
        /// <summary>
        /// Get a material through the database line
        /// </summary>
        /// <param name="filterRow"></param>
        /// <returns></returns>
        public static Material RowToMaterial(DataRow filterRow, TableXML table)
        {
            // Material needs a public parameterless constructor.
            return ObjectMapper.MapperTableToObject<Material>(filterRow, table);
        }

        /// <summary>
        /// Get a database line through the material object
        /// </summary>
        /// <param name="material"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        public static DataRow MaterialToRow(Material material, TableXML table, DataRow newRow)
        {
            return ObjectMapper.MapperObjectToTable(material, table, newRow);
        }
    }
}
