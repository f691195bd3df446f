/*
 * Carries an optional ID and the name of the requested action.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model
{
    public class Request
    {
        public Guid? ID { get; set; }
        public string ActionName { get; set; }
    }
}
