/*
 * An area row tied to one line by ID and by reference, holding the area's sub-areas.
 */
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class Area:Table
    {
        public List<SubArea> subAreas { get; set; }
        public Guid LineId { get; set; }
        public Line Line { get; set; }

    }
}
