/*
 * Carries a list of event frames and a total record count, both as public fields.
 */
using Melrovio.DallaTra.Portal.Model;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public class EventFrameDTO
    {
        public List<EventFrameAF> EventFrames;
        public int TotalRecords;
    }
}
