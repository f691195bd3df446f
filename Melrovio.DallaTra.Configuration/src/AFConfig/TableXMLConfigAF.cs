using Melrovio.DallaTra.Configuration.ModelsConfig;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace Melrovio.DallaTra.Configuration.AFConfig
{
    /// <summary>
    /// Caches parsed table-mapping XML files by path for the life of the application.
    /// </summary>
    public class TableXMLConfigAF
    {
        private static ConcurrentDictionary<string, TableXML> KeyValues = new ConcurrentDictionary<string, TableXML>();
        public static TableXML GetTable(string fileNameTable)
        {
            TableXML table;
            // Lookups read the concurrent dictionary without the lock while additions hold it; the
            // key check is repeated inside the lock so a file is added only once.
            if (!KeyValues.TryGetValue(fileNameTable, out table))
            {
                lock (typeof(TableXMLConfigAF))
                {
                    if (!KeyValues.ContainsKey(fileNameTable))
                        KeyValues.TryAdd(fileNameTable, ReadTableXML(fileNameTable));
                }
            }
            // Read again from the dictionary, because the TryGetValue result is left unset when
            // the entry was added in this call.
            return KeyValues[fileNameTable];
        }

        /// <summary>
        /// Parses one mapping file; the path is resolved against the web application root, so it
        /// needs a hosting environment.
        /// </summary>
        private static TableXML ReadTableXML(string fileNameTable)
        {
            XDocument doc = XDocument.Load(HostingEnvironment.MapPath(fileNameTable));
            TableXML table = new TableXML();
            List<ColumnXML> columns = new List<ColumnXML>();

            // Only the first Tabela element is used; if there is none, this throws a null
            // reference.
            table.Name = doc.Descendants("Tabela").FirstOrDefault().Attribute("Name").Value;
            // Mapper is the Mapper attribute, wherever it stands; null when there is none.
            table.Mapper = doc.Descendants("Tabela").FirstOrDefault().Attribute("Mapper")?.Value;
                

            // Every Coluna element in the document is taken, whatever its parent. A missing
            // attribute throws.
            foreach (XElement node in doc.Descendants("Coluna"))
            {
                columns.Add(new ColumnXML
                {
                    Name = node.Attribute("Name").Value,
                    Type = Type.GetType("System."+node.Attribute("Type").Value),
                    Mapper = node.Attribute("Mapper").Value,
                    PrimaryKey = node.Attribute("PrimaryKey").Value
                });

            }

            table.Columns = columns;
            return table;
        }


    }
}
