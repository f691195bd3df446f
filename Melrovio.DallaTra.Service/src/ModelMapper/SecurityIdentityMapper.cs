/*
 * Builds a SecurityIdentityAF from an AFSecurityIdentity: the ID and name are copied, the source
 * object is kept on the model, and SecurityMappingAFMapper converts each security mapping into an
 * entry of the Users list.
 */
using OSIsoft.AF;
using OSIsoft.AF.Data;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using System.Linq;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SecurityIdentityMapper
    {
        public static SecurityIdentityAF AFSecurityIdentityToSecurityIdentityAF(AFSecurityIdentity aFSecurityIdentity)
        {
            SecurityIdentityAF securityIdentityAF = new SecurityIdentityAF
            {
                ID = aFSecurityIdentity.ID,
                Name = aFSecurityIdentity.Name,
                AFSecurityIdentity = aFSecurityIdentity
            };

            AFNamedCollection<AFSecurityMapping> mappings = aFSecurityIdentity.GetSecurityMappings();

            // Users gets one entry per mapping in collection order; an identity without mappings
            // ends up with an empty list, not null.
            securityIdentityAF.Users = mappings.Cast<AFSecurityMapping>()
                        .Select(map => SecurityMappingAFMapper.AFSecurityMappingToSecurityMappingAF(map))
                        .ToList();
                        
            return securityIdentityAF;
        }
    }
}
