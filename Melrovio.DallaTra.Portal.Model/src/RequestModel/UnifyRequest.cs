/*
 * Names an optional base event and the event IDs to unify with it.
 */
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
   public class UnifyRequest
    {
        public Guid? IdEventBaseUnify { get; set; }
        public List<Guid> idEventsUnify { get; set; }
    }
}
