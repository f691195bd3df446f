/*
 * Carries the ID of the copied event frame and the list of event frames the request targets.
 */
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class CopyPasteRequest
    {
        public Guid idEventCopied { get; set; }
        public List<EventFrameAF> eventFrameAFs { get; set; }
    }
}
