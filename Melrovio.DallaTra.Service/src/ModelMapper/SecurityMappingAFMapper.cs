/*
 * Creates SecurityMappingAF records either from an AF security mapping, copying its five fields
 * directly, or from an Active Directory UserPrincipal.
 */
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using OSIsoft.AF;
using System.DirectoryServices.AccountManagement;
using System;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SecurityMappingAFMapper
    {
        public static SecurityMappingAF AFSecurityMappingToSecurityMappingAF(AFSecurityMapping mapping)
        {
            return new SecurityMappingAF
            {
                ID = mapping.ID,
                Name = mapping.Name,
                Description = mapping.Description,
                Account = mapping.Account,
                AccountDisplayName = mapping.AccountDisplayName             
            };
        }

        /// <summary>
        /// Account and AccountDisplayName both receive the SAM account name and Name takes the
        /// display name; casting the nullable Guid throws InvalidOperationException if the
        /// principal has none.
        /// </summary>
        public static SecurityMappingAF UserPrincipalToSecurityMappingAF(UserPrincipal userPrincipal)
        {
            return new SecurityMappingAF
            {
                ID = (Guid)userPrincipal.Guid,
                Name = userPrincipal.DisplayName,
                Description = userPrincipal.Description,
                Account = userPrincipal.SamAccountName,
                AccountDisplayName = userPrincipal.SamAccountName
            };
        }
    }
}
