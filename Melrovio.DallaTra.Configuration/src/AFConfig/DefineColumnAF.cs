/*
 * Pairs a column name, read from the configuration table under the given key, with a
 * caller-supplied Type.
 */
using System;

namespace Melrovio.DallaTra.Configuration.AFConfig
{
    public class DefineColumnAF
    {
        public DefineColumnAF(string keyTableConfig, Type valueType)
        {
            Name = Config.GetAppSetting(keyTableConfig);
            ValueType = valueType;
        }

        public string Name { get; set; }
        public Type ValueType { get; set; }
    }
}
