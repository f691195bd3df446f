using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Util;
using System.Data;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    /// <summary>
    /// Responsável por fazer o mapeamento generico para um objeto
    /// </summary>
    public class ObjectMapper
    {
        /// <summary>
        /// Responsável por fazer o mapeamento de um DataRow para o objeto informado
        /// </summary>
        /// <typeparam name="T">Tipo do objeto para qual será feito o mapeamento</typeparam>
        /// <param name="row">DataRow com os dados a ser mapeado</param>
        /// <param name="table">Estrutura da tabela TableXML referente a linha da tabela</param>
        /// <returns></returns>
        public static T MapperTableToObject<T>(DataRow row, TableXML table)
        {

            // T needs a public parameterless constructor; properties no column names keep their
            // defaults.
            var obj = (T)System.Activator.CreateInstance(typeof(T));

            foreach (var column in table.Columns)
            {
                var propertie = obj.GetType().GetProperty(column.Mapper);
                // A column without a matching public property aborts the whole mapping.
                if (propertie == null) throw new NotFoundException(MessageException.NotFound(column.Mapper, "column", "table", table));

                // DBNull becomes null; other values go in unconverted, so a long cell into an int
                // property throws.
                dynamic value = row[column.Name] is System.DBNull ? null : row[column.Name];

                propertie.SetValue(obj, value);
            }

            return obj;
        }


        /// <summary>
        /// Responsible for the mapping of a type object to a line of DataTable
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="table">Structure of the TableXML table of the table</param>
        /// <param name="newLine">DataRow of the line to be filled</param>
        /// <returns></returns>
        public static DataRow MapperObjectToTable(object obj, TableXML table, DataRow newLine)
        {
            foreach (var column in table.Columns)
            {
                var propertie = obj.GetType().GetProperty(column.Mapper);
                if (propertie == null) throw new NotFoundException(MessageException.NotFound(column.Mapper, "column", "table", table));

                // Nulls become DBNull.Value. The row is filled in place, not added to a table; a
                // throw midway leaves earlier columns written.
                newLine[column.Name] = propertie.GetValue(obj) == null ? System.DBNull.Value : propertie.GetValue(obj);
            }

            return newLine;
        }
    }
}
