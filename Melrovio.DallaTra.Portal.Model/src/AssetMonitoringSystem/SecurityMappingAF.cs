/*
 * Maps an account, with its display name and user name, to an AF security identity.
 */
using Melrovio.DallaTra.Portal.Model.EntityModel;
using OSIsoft.AF;
using OSIsoft.AF.Security;
using System;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class SecurityMappingAF : ObjectAF
    {
        /// <summary>
        /// ID, Name and Description hide the ObjectAF members, so a value set through an ObjectAF
        /// reference lands in a separate property.
        /// </summary>
        public new Guid ID { get; set; }
        public new string Name { get; set; }
        public new string Description { get; set; }
        public string Account { get; set; }
        public string AccountDisplayName { get; set; }
        public string UserName { get; set; }
        public SecurityIdentityAF SecurityIdentityAF { get; set; }
    }
}
