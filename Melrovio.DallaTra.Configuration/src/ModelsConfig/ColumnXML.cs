/*
 * Holds one Coluna element's Name, Mapper and PrimaryKey attribute text and its resolved System
 * type, which is null when no such type exists.
 */
using System;

namespace Melrovio.DallaTra.Configuration.ModelsConfig
{
    public class ColumnXML
    {
        public string Name { get; set; }
        public string Mapper { get; set; }
        public string PrimaryKey { get; set; }
        public Type Type { get; set; }
    }
}
