/*
 * Pairs a base event frame with the event frames split from it.
 */
using Melrovio.DallaTra.Portal.Model;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public class EventFrameSplitDTO
    {
        public EventFrameAF EventBase { get; set; }
        public List<EventFrameAF> SplitEvents { get; set; }

    }
}
