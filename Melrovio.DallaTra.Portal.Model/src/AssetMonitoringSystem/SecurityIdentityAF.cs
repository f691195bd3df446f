/*
 * Pairs an AF security identity with its name, description, menus and user mappings. Users starts
 * as an empty list, while Menus stays null until it is set.
 */
using OSIsoft.AF;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class SecurityIdentityAF
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<MenuAF> Menus { get; set; }
        public List<SecurityMappingAF> Users { get; set; } = new List<SecurityMappingAF>();
        public AFSecurityIdentity AFSecurityIdentity { get; set; }
    }
}
