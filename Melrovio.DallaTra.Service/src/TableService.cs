using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Configuration.AFConfig;
using static Melrovio.DallaTra.Service.ModelMapper.ObjectMapper;
using OSIsoft.AF.Asset;
using OSIsoft.AF;
using static Melrovio.DallaTra.Util.MessageException;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using System.Reflection;

namespace Melrovio.DallaTra.Service
{
    /// <summary>
    /// Subclasses supply the configured table path; every read and write below resolves the table
    /// and its column definitions from that path.
    /// </summary>
    public abstract class TableService : BaseService
    {
        /// <summary>
        /// Method to get the xml path
        /// </summary>
        /// <returns>xml path</returns>
        public virtual string GetTablePath()
        {
            // Any subclass that uses the table methods must override this, or every call fails
            // here.
            throw new NotImplementedException("In the parent class, override the method GetTablePath()");
        }

        /// <summary>
        /// Method to get the table class
        /// </summary>
        /// <returns>Class Table</returns>
        public virtual TableXML GetTableXML()
        {

            return TableXMLConfigAF.GetTable(GetTablePath());
        }

        /// <summary>
        /// Method to get the PI table name
        /// </summary>
        /// <returns>PI table name</returns>
        public string GetTableName()
        {
            return TableXMLConfigAF.GetTable(GetTablePath()).Name;
        }

        /// <summary>
        /// Method for retrieving PI table
        /// </summary>
        /// <returns>Returns the PI Table</returns>
        public AFTable GetAFTable()
        {
            //Name Table is not null or empty
            if (String.IsNullOrWhiteSpace(GetTableName()))
            {
                // Reached both when the configured name is empty and when it is only whitespace.
                throw new ArgumentNullException("GetTableName()");
            }

            var database = GetDatabaseAF();

            //Updating question on PI server
            database.Refresh();

            //Check in PI if the Table exists
            var table = database.Tables[GetTableName()];
            if (table == null)
            {
                throw new NotFoundException(NotFound(GetTableName(), "table", "database", database));
            }

            return table;
        }

        /// <summary>
        /// Method to retrieve PI datatable
        /// </summary>
        /// <returns>Returns the PI Datatable</returns>
        public DataTable GetDataTable()
        {
            var table = GetAFTable();

            //See that the attributes exist and if they are of the type passed in
            foreach (ColumnXML column in TableXMLConfigAF.GetTable(GetTablePath()).Columns)
            {
                //Checks if the attribute exists
                var datacolumn = table.Table.Columns[column.Name];

                if (datacolumn == null)
                {
                    throw new NotFoundException(NotFound(column.Name, "column", "table", table));
                }

                //Checks if the attribute is valid datatype
                if (!datacolumn.DataType.Equals(column.Type))
                {
                    throw new ArgumentException($"Column {column.Name} is not of the type {column.Type.FullName }");
                }
            }
            return table.Table;
        }

        /// <summary>
        /// Send all objects registered in PI (respecting the PI table)
        /// </summary>
        /// <typeparam name="T"> Generic For Manager this component: Area, EPomp, Equipament, Line, Maintenance, Scheduled Stop, Shift, Submodule, System, Train </typeparam>
        /// <returns> Returns the objects registered in PI </returns>
        public List<T> GetAll<T>()
        {
            var dataRows = GetDataTable().AsEnumerable();
            // Rows are mapped in parallel, so the order of the returned list is not guaranteed to
            // follow the table row order.
            return dataRows.AsParallel().Select(x => MapperTableToObject<T>(x, GetTableXML())).ToList();
        }

        /// <summary>
        /// Retrieves the column to be dynamic, and retrieves the column if the column search or retrieval. Ex: GUID
        /// </summary>
        /// <param name="table">DataTable of the Table that will be searched in PI</param>
        /// <param name="obj">object whose key is looked up</param>
        public DataRow GetById(DataTable table, Object obj, TableXML tableXml)
        {
            var table2 = GetAFTable();

            // Uses the first column marked with PrimaryKey "true"; if none is marked, column is
            // null and the next line throws.
            ColumnXML column = tableXml.Columns.Where(x => x.PrimaryKey == "true").FirstOrDefault();

            PropertyInfo prop = obj.GetType().GetProperty(column.Mapper);

            // The key column and the mapped property must both hold Guid values; returns null when
            // no row matches.
            return table.AsEnumerable()
                  .Where(row => row.Field<Guid>(column.Name) == (Guid)prop.GetValue(obj, null))
                  .FirstOrDefault();
        }

        /// <summary>
        /// Create a row in a PI table
        /// </summary>
        /// <param name="model">Model that will be created. Ex: If SubModule, use the SubModule class</param>
        public void CreateObject(object model)
        {
            //Retrieves the table from PI
            var table = GetDataTable();

            // The new row follows the validated table schema; it is mapped before being added so
            // the table only receives a filled row.
            DataRow row = table.NewRow();
            //Map the row with the values
            MapperObjectToTable(model, GetTableXML(), row);

            // The row is added to the in-memory table only; nothing here writes it back to the
            // server.
            table.Rows.Add(row);
        }

        /// <summary>
        /// Edit a row in a PI table
        /// </summary>
        /// <param name="model">Model that will be edited. Ex: If SubModule, use the SubModule class</param>
        public void EditObject(object model)
        {
            //Retrieves the row from PI
            var datarow = GetById(GetDataTable(), model, GetTableXML());
            //Map the row with the values
            MapperObjectToTable(model, GetTableXML(), datarow);
        }
    }
}
