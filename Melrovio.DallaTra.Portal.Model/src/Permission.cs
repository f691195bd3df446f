/*
 * Links a menu entry to a permission flag; Clone returns a shallow member-wise copy.
 */
using System;


namespace Melrovio.DallaTra.Portal.Model
{
    public class Permission : Table, ICloneable
    {
        public Guid MenuId { get; set; }
        public bool HasPermission { get; set; }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
