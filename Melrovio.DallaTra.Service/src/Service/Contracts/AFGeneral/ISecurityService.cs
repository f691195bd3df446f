/*
 * Contract for security work: reading AF security identities with their user mappings, getting
 * object security for a MenuAF, creating and updating identities, adding and removing users,
 * checking permissions, and looking up users and emails through Active Directory types from
 * System.DirectoryServices.AccountManagement and through Windows identities.
 */
using System.Collections.Generic;
using OSIsoft.AF;
using OSIsoft.AF.Data;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.Enums;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Portal.Model.EntityModel;

using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface ISecurityService
    {
        List<SecurityIdentityAF> GetSecurityIdentityAFs(string identityName);

        List<SecurityIdentityAF> GetSecurityIdentitiesWithUserNames(string identityName);

        AFSecurity GetObjectSecurity(MenuAF menu);

        AFSecurity GetObjectSecurityByMenu(MenuAF menu);

        void UpdateSecurity(SecurityIdentityAF securityIdentityAF);

        void CreateSecurity(SecurityIdentityAF securityIdentityAF);

        /// <summary>
        /// AddUser and RemoveUser return the single affected identity, while AddIdentity returns a
        /// list of identities.
        /// </summary>
        SecurityIdentityAF AddUser(SecurityMappingAF securityMappingAF);

        List<SecurityIdentityAF> AddIdentity(SecurityIdentityAF securityIdentityAF);

        SecurityIdentityAF RemoveUser(SecurityMappingAF securityMappingAF);

        UserAF GetPermissionsUser(WindowsIdentity windowsidentity);

        User GetUserFromAD(string value, ADSearch searchType);

        /// <summary>
        /// All three arguments are plain strings, unlike GetPermissionsUser, which needs a
        /// WindowsIdentity.
        /// </summary>
        bool HasPermission(string userLogin, string permissionName, string menuName);

        WindowsIdentity GetWindowsIdentityByUserLogin(string login);

        List<Email> GetSecurityIdentityEmails(string identityName);

        string GetCurrentUserName();
        string GetUserFromADByLogon(string logon);

        bool HasIdentityPermission(string identityName);
    }
}
