/*
 * Table subtype pairing a permission id with an identity name.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model
{
    public class PermissionIdentity : Table
    {
        public Guid PermissionId { get; set; }
        public string IdentityName { get; set; }
    }
}
