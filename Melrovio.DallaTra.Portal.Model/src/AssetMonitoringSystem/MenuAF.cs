/*
 * Describes a menu entry tied to an AF security item and carries the permissions on it. It can be
 * cloned so that the clone gets its own copy of the permission list.
 */
using OSIsoft.AF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class MenuAF : Table, ICloneable
    {
        public new string Name { get; set; }
        public new Guid ID { get; set; }
        public Guid IDItem { get; set; }
        public string TypeItem { get; set; }
        public AFSecurityItem SecurityItem
        {
            get
            {
                // TryParse leaves the default AFSecurityItem value when TypeItem is null or names
                // no member of the enum.
                System.Enum.TryParse(TypeItem, out AFSecurityItem result);
                return result;
            }
        }
        public SecurityAF Permissions { get; set; }
        public new bool Delete { get; set; }
        public List<Permission> PermissionsList { get; set; } = new List<Permission>();

        public object Clone()
        {
            var result = (MenuAF)MemberwiseClone();
            // MemberwiseClone would share the list, so each Permission is cloned into a new list.
            // The SecurityAF in Permissions stays shared between original and clone.
            result.PermissionsList = PermissionsList.Select(x => (Permission)x.Clone()).ToList();

            return result;
        }

        public void SetPermissions(SecurityAF permissions)
        {
            Permissions = permissions;
        }
    }
}
