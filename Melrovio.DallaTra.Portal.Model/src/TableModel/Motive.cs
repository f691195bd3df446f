/*
 * A motive row tied to one area by a required ID.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class Motive : Table
    {
        public Guid AreaId { get; set; }
    }
}
