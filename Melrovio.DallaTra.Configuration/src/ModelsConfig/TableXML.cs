/*
 * Table description built by TableXMLConfigAF: the Tabela name, an optional Mapper, and its
 * columns.
 */
using System.Collections.Generic;

namespace Melrovio.DallaTra.Configuration.ModelsConfig
{
    public class TableXML
    {
        public string Name { get; set; }
        public string Mapper { get; set; }
        public List<ColumnXML> Columns { get; set; }
    }
}
