/*
 * Links a root cause row to an optional direct cause by ID.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class CauseRoot:Table
    {
        public Guid? IDCauseDirect { get; set; }

        public CauseDirect CauseDirect { get; set; }
    }
}
