/*
 * A sub-area row linked to an optional parent area.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class SubArea : Table
    {
        public Guid? IDArea { get; set; }
        public Area Area { get; set; }
    }
}
