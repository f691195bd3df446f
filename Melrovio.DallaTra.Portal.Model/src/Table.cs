/*
 * Base class for lookup rows: an optional ID, a name, a delete flag and a reference string.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model
{
    public abstract class Table
    {
        public Guid? ID { get; set; }
        public string Name { get; set; }
        public bool Delete { get; set; }
        public string Reference { get; set; }
    }
}
