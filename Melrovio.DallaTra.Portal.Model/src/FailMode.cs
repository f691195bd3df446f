/*
 * Describes a failure mode for an equipment type, optionally linked to a component by ID.
 */
using Melrovio.DallaTra.Portal.Model;
using System;

namespace Melrovio.DallaTra.Portal.Model
{
    public class FailMode : Table
    {
        public string TypeEquipment { get; set; }

        public Component component { get; set; }

        public Guid? IDComponent { get; set; }
    }
}
