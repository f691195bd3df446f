/*
 * PermissionIdentity table contract that adds a read and a delete by identity name, and a read for
 * a list of AFSecurityIdentity objects.
 */
using System.Collections.Generic;
using Melrovio.DallaTra.Portal.Model;
using OSIsoft.AF;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IPermissionIdentityService : ITableBase<PermissionIdentity>
    {
        IEnumerable<PermissionIdentity> GetByIdentityName(string identityName);
        IEnumerable<PermissionIdentity> GetBySecList(IList<AFSecurityIdentity> aFSecurityIdentities);
        void DeleteByIdentityName(string identityName);
    }
}
