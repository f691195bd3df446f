/*
 * Manages portal access on top of AF security. It lists AF security identities filtered by a
 * configured name prefix, maps Windows accounts to them and grants AF rights on the object behind
 * each menu. It also keeps per-identity menu permission rows through the permission identity
 * service. GetPermissionsUser builds a user's effective access from the user's AF identities, the
 * stored permission rows and the AF rights on each menu's object; membership in the configured
 * administrator group overrides this with full rights. Active Directory lookups turn logins into
 * display names and e-mail addresses.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.Enums;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Web;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;
using FileConfig = Melrovio.DallaTra.Configuration.FileConfig;

namespace Melrovio.DallaTra.Service.Service
{
    public class SecurityService : BaseService, ISecurityService
    {
        /// <summary>
        /// Resolves AF elements by ID for menus whose security item is an Element; used by both
        /// object-security lookups.
        /// </summary>
        private readonly IElementService _elementService;
        private readonly IAuthorizeService _authorizeService;
        /// <summary>
        /// Supplies the menu definitions, each carrying a PermissionsList whose HasPermission flags
        /// are set per identity or user.
        /// </summary>
        private readonly IMenuService _menuService;
        /// <summary>
        /// Stores rows that pair an identity name with a permission ID; these rows are the
        /// portal-level grants, kept apart from AF rights.
        /// </summary>
        private readonly IPermissionIdentityService _permissionIdentityService;

        public SecurityService(
            IElementService elementService,
            IAuthorizeService authorizeService,
            IMenuService menuService,
            IPermissionIdentityService permissionIdentityService)
        {
            _elementService = elementService;
            _authorizeService = authorizeService;
            _menuService = menuService;
            _permissionIdentityService = permissionIdentityService;
        }

        #region Sgp Share - File share

        /// <summary>
        /// Returns matching identities, each with a full menu list whose permission flags show that
        /// identity's stored grants. identityName is matched as a case-insensitive substring, so an
        /// empty string matches every identity that passes the prefix filter.
        /// </summary>
        public List<SecurityIdentityAF> GetSecurityIdentityAFs(string identityName)
        {
            AFDatabase database = GetDatabaseAF();
            AFSecurity.ClearSecurityRightsCache(GetPISystem());

            string prefixNameIdentities = AFConfig.Config.GetAppSetting("PrefixNameIdentity");
            // A "*" setting turns into an empty prefix, and StartsWith("") is true for every name,
            // so no prefix filtering happens.
            prefixNameIdentities = prefixNameIdentities == "*" ? "" : prefixNameIdentities;

            // Candidates are the identities that hold an entry on the database's own security, not
            // every identity on the PI system.
            var securityIdentities = database.Security.GetSecurityEntries()
                .Select(ent => ent.Identity).Cast<AFSecurityIdentity>().ToList()
                .Where(x => x.Name.ToLower().Contains(identityName.ToLower()) && x.Name.ToLower().StartsWith(prefixNameIdentities.ToLower()))
                .Select(identity => SecurityIdentityMapper.AFSecurityIdentityToSecurityIdentityAF(identity))
                .ToList();

            var menus = _menuService.FindAll().ToList();

            // Every identity gets one clone per menu. A permission is flagged when any stored row
            // for the identity's name carries its ID. Permissions with no matching row keep the
            // flag value they had on the clone.
            foreach (var identity in securityIdentities)
            {
                identity.Menus = new List<MenuAF>();
                var permissions = _permissionIdentityService.GetByIdentityName(identity.Name).ToList();
                
                foreach (var menu in menus)
                {
                    MenuAF menuCopy = (MenuAF)menu.Clone();
                    foreach (var permission in menuCopy.PermissionsList)
                    {
                        if (permissions.Any(x => x.PermissionId == permission.ID))
                        {
                            permission.HasPermission = true;
                        }
                    }

                    identity.Menus.Add(menuCopy);
                }
            }

            return securityIdentities;
        }

        /// <summary>
        /// Runs the same identity query as GetSecurityIdentityAFs but without menu data, and copies
        /// each mapped user's Description into UserName so callers can show a readable name.
        /// </summary>
        public List<SecurityIdentityAF> GetSecurityIdentitiesWithUserNames(string identityName)
        {
            AFDatabase database = GetDatabaseAF();
            AFSecurity.ClearSecurityRightsCache(GetPISystem());

            string prefixNameIdentities = AFConfig.Config.GetAppSetting("PrefixNameIdentity");
            prefixNameIdentities = prefixNameIdentities == "*" ? "" : prefixNameIdentities;

            var securityIdentities = database.Security.GetSecurityEntries().Select(ent => ent.Identity).Cast<AFSecurityIdentity>().ToList()
                .Where(x => x.Name.ToLower().Contains(identityName.ToLower()) && x.Name.ToLower().StartsWith(prefixNameIdentities.ToLower()))
                .Select(identity => SecurityIdentityMapper.AFSecurityIdentityToSecurityIdentityAF(identity))
                .ToList();

            securityIdentities.ForEach(x =>
                x.Users.ForEach(z =>
                {
                    z.UserName = z.Description;
                })
                );

            return securityIdentities;
        }

        /// <summary>
        /// Finds the AF security object that guards a menu's target, chosen by SecurityItem.
        /// Element templates and tables are looked up by IDItem in the database, and elements
        /// through the element service. Returns null when the target is not found or the item type
        /// is not one of these three. CreateSecurity uses this lookup.
        /// </summary>
        public AFSecurity GetObjectSecurity(MenuAF menu)
        {
            AFDatabase database = GetDatabaseAF();
            AFSecurity objectSecurity = null;

            // Writes the names of all database tables to the debug log before the lookup.
            FWLog.DoLog(LogLevel.DEBUG, string.Join(", ", database.Tables.Select(x => x.Name)));

            switch (menu.SecurityItem)
            {
                case AFSecurityItem.ElementTemplate:
                    AFElementTemplate afElementTemplate = database.ElementTemplates[menu.IDItem];
                    if (afElementTemplate != null)
                    {
                        objectSecurity = afElementTemplate.Security;
                    }
                    break;
                case AFSecurityItem.Table:
                    AFTable afTable = database.Tables[menu.IDItem];
                    if (afTable != null)
                    {
                        objectSecurity = afTable.Security;
                    }
                    break;
                case AFSecurityItem.Element:
                    AFElement afElement = _elementService.GetAFElementByID(menu.IDItem);
                    if (afElement != null)
                    {
                        objectSecurity = afElement.Security;
                    }
                    break;
                default:
                    break;
            }

            return objectSecurity;
        }

        /// <summary>
        /// Same as GetObjectSecurity except for tables: the table is found by a fixed name prefix
        /// followed by the menu's Name, not by IDItem. GetPermissionsUser uses this variant, so a
        /// table menu whose name does not produce an existing table gets null here.
        /// </summary>
        public AFSecurity GetObjectSecurityByMenu(MenuAF menu)
        {
            AFDatabase database = GetDatabaseAF();
            AFSecurity objectSecurity = null;

            switch (menu.SecurityItem)
            {
                case AFSecurityItem.ElementTemplate:
                    AFElementTemplate afElementTemplate = database.ElementTemplates[menu.IDItem];
                    if (afElementTemplate != null)
                    {
                        objectSecurity = afElementTemplate.Security;
                    }
                    break;
                case AFSecurityItem.Table:
                    AFTable afTable = database.Tables["SGP - Hidrato - " + menu.Name];
                    if (afTable != null)
                    {
                        objectSecurity = afTable.Security;
                    }
                    break;
                case AFSecurityItem.Element:
                    AFElement afElement = _elementService.GetAFElementByID(menu.IDItem);
                    if (afElement != null)
                    {
                        objectSecurity = afElement.Security;
                    }
                    break;
                default:
                    break;
            }

            return objectSecurity;
        }

        /// <summary>
        /// Replaces the stored permission rows of one identity. First every row for the identity's
        /// name is deleted, then a row is created for each permission flagged HasPermission that
        /// has a non-null ID. Reversing the two steps would delete the new rows as well. Menus with
        /// a null PermissionsList add nothing.
        /// </summary>
        public void UpdateSecurity(SecurityIdentityAF securityIdentityAF)
        {
            AFDatabase database = GetDatabaseAF();

            // The identity is looked up by ID among the database's security entries, and its Name
            // is the key for the stored rows.
            AFSecurityIdentity identity = database.Security.GetSecurityEntries().Select(ent => ent.Identity)
                .FirstOrDefault(x => x.ID == securityIdentityAF.ID);

            _permissionIdentityService.DeleteByIdentityName(identity.Name);

            foreach (MenuAF menu in securityIdentityAF.Menus)
            {
                menu.PermissionsList?.ForEach(permission =>
                {
                    if (permission.HasPermission)
                    {
                        if (permission.ID != null)
                        {
                            PermissionIdentity permissionIdentity = new PermissionIdentity()
                            {
                                IdentityName = identity.Name,
                                PermissionId = permission.ID.Value
                            };

                            _permissionIdentityService.Create(permissionIdentity);
                        }
                    }
                });
            }

            // Stored rows go through the permission service; the database check-in follows the
            // loop.
            database.CheckIn();
        }

        /// <summary>
        /// Grants AF rights on each menu's guarding object, one right per call. Menus whose
        /// Permissions is null, or that have no guarding object, are skipped.
        /// </summary>
        public void CreateSecurity(SecurityIdentityAF securityIdentityAF)
        {
            AFDatabase database = GetDatabaseAF();

            // The identity is looked up by ID among the database's security entries, the same way
            // as in UpdateSecurity.
            AFSecurityIdentity identity = database.Security.GetSecurityEntries().Select(ent => ent.Identity)
                    .FirstOrDefault(x => x.ID == securityIdentityAF.ID);
        
            foreach (MenuAF menu in securityIdentityAF.Menus)
            {
                if (menu.Permissions != null)
                {
                    AFSecurity objectSecurity = GetObjectSecurity(menu);
                    if (objectSecurity == null)
                        continue;

                    // Each flag appends its right next to the group's existing rights, so with
                    // Read and Write both set the group ends up with both rights on the object.
                    if (menu.Permissions.CanRead)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.Read,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }

                    if (menu.Permissions.CanWrite)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.Write,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }

                    if (menu.Permissions.CanDelete)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.Delete,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }

                    if (menu.Permissions.CanReadData)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.ReadData,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }

                    if (menu.Permissions.CanWriteData)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.WriteData,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }

                    if (menu.Permissions.HasAdmin)
                    {
                        AFSecurity.AddIdentity(
                            GetPISystem(),
                            identity,
                            new List<AFSecurity>() { objectSecurity },
                            AFSecurityRights.Admin,
                            AFSecurityRights.None,
                            AFSecurityOperation.Append,
                            false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a Windows account to an identity and returns the identity as it reads after the
        /// change. If the identity has no ID yet, AddIdentity creates it first and writes the new
        /// ID back into securityMappingAF.SecurityIdentityAF. Without that step, the lookup by ID
        /// below would find nothing.
        /// </summary>
        public SecurityIdentityAF AddUser(SecurityMappingAF securityMappingAF)
        {
            PISystem piSystem = GetPISystem();
            AFDatabase database = GetDatabaseAF();

            if (securityMappingAF.SecurityIdentityAF.ID == Guid.Empty)
            {
                AddIdentity(securityMappingAF.SecurityIdentityAF);
            }

            AFSecurityIdentity securityIdentity = database.Security.GetSecurityEntries().Select(ent => ent.Identity)
                    .FirstOrDefault(x => x.ID == securityMappingAF.SecurityIdentityAF.ID);

            // A null Account becomes an empty account name. The new mapping gets the supplied
            // Description, and the PI system is checked in before the identity is read again.
            NTAccount account = new NTAccount(securityMappingAF.Account ?? "");
            piSystem.SecurityMappings.Add(null, account, securityIdentity, null).Description = securityMappingAF.Description;
            piSystem.CheckIn();

            // The identity is read again after the check-in, so the mapped result includes the
            // mapping just added.
            securityIdentity = database.Security.GetSecurityEntries().Select(ent => ent.Identity)
                .FirstOrDefault(x => x.ID == securityMappingAF.SecurityIdentityAF.ID);

            return SecurityIdentityMapper.AFSecurityIdentityToSecurityIdentityAF(securityIdentity);
        }

        /// <summary>
        /// Creates a PI system identity and grants it Read on the database's security object. The
        /// configured prefix plus " - " is put in front of the name unless the name already
        /// contains that text. For example, setting "XYZ" with name "Operators" gives "XYZ -
        /// Operators", and name "XYZ - Operators" is kept as is. With "*" no prefix is added.
        /// </summary>
        public List<SecurityIdentityAF> AddIdentity(SecurityIdentityAF securityIdentityAF)
        {
            PISystem piSystem = GetPISystem();
            AFDatabase database = GetDatabaseAF();

            string prefixNameIdentities = AFConfig.Config.GetAppSetting("PrefixNameIdentity");
            prefixNameIdentities = prefixNameIdentities == "*" ? "" : prefixNameIdentities + " - ";

            if (securityIdentityAF.Name.Contains(prefixNameIdentities))
            {
                prefixNameIdentities = "";
            }

            var newIdentity = piSystem.SecurityIdentities.Add(prefixNameIdentities + securityIdentityAF.Name);
            newIdentity.Description = securityIdentityAF.Description;
            piSystem.CheckIn();

            // The identity must be checked in before it is given rights on the database security.
            // It is appended with Read and no denied rights.
            AFSecurity.AddIdentity(
                piSystem,
                newIdentity,
                new List<AFSecurity>() { database.Security },
                AFSecurityRights.Read,
                AFSecurityRights.None,
                AFSecurityOperation.Append,
                true);

            // The new ID is written back into the argument; AddUser relies on this to find the
            // identity it has just created.
            securityIdentityAF.ID = newIdentity.ID;

            // Returns every prefix-matching identity with menu data, not only the new one.
            return GetSecurityIdentityAFs("");
        }

        /// <summary>
        /// Removes the mapping whose Name equals securityMappingAF.Name from the identity with the
        /// given ID. The PI system is changed and checked in only when such a mapping exists. The
        /// identity is then read again and returned either way.
        /// </summary>
        public SecurityIdentityAF RemoveUser(SecurityMappingAF securityMappingAF)
        {
            PISystem piSystem = GetPISystem();
            AFDatabase database = GetDatabaseAF();

            AFSecurityMapping removeMapping = database.Security.GetSecurityEntries().Select(ent => ent.Identity)
                .FirstOrDefault(x => x.ID == securityMappingAF.SecurityIdentityAF.ID)
                .GetSecurityMappings().Cast<AFSecurityMapping>().FirstOrDefault(mapping => mapping.Name == securityMappingAF.Name);

            if (removeMapping != null)
            {
                piSystem.SecurityMappings.Remove(removeMapping);
                piSystem.CheckIn();
            }

            var securityIdentity = database.Security.GetSecurityEntries().Select(ent => ent.Identity).FirstOrDefault(x => x.ID == securityMappingAF.SecurityIdentityAF.ID);

            return SecurityIdentityMapper.AFSecurityIdentityToSecurityIdentityAF(securityIdentity);
        }

        /// <summary>
        /// Builds the signed-in user's access profile. The user's AF identities are filtered by
        /// prefix, and the user counts as admin when a filtered identity name contains the
        /// configured administrator group, compared without case. Menus get permission flags from
        /// the stored rows, or all flags for admins, plus AF rights from each menu's object. A
        /// PortalException is thrown when no filtered identity exists, or when a non-admin can read
        /// no menu.
        /// </summary>
        public UserAF GetPermissionsUser(WindowsIdentity windowsidentity)
        {
            FWLog.DoLog(LogLevel.DEBUG, "GetPermissionsUser");

            string administratorGroup = AFConfig.Config.GetAppSetting("AdministratorGroup");
            UserAF userAF = new UserAF()
            {
                Name = windowsidentity.Name
            };

            FWLog.DoLog(LogLevel.DEBUG, "administratorGroup: " + administratorGroup);
            FWLog.DoLog(LogLevel.DEBUG, "userAF - AccountName:" + userAF.AccountName + " Groups:" + userAF.Groups?.ToString() + " HasAdmin: " + userAF.HasAdmin + " Name: " + userAF.Name);

            AFDatabase database = GetDatabaseAF();
            AFSecurity.ClearSecurityRightsCache(GetPISystem());

            string prefixNameIdentities = AFConfig.Config.GetAppSetting("PrefixNameIdentity");
            prefixNameIdentities = prefixNameIdentities == "*" ? "" : prefixNameIdentities;

            IList<AFSecurityIdentity> identitiesUser = AFSecurity.GetUserIdentities(GetPISystem(), windowsidentity);

            FWLog.DoLog(LogLevel.DEBUG, "Identidades do usuário " + windowsidentity.Name + ": " + string.Join(",", identitiesUser.Select(x => x.Name).ToList()) + " " + $"Count{identitiesUser.Count}");

            // Both the names and the prefix are lower-cased and trimmed before StartsWith, so a
            // prefix setting of "ABC" also keeps an identity named "abc - Ops".
            identitiesUser = identitiesUser.Where(x => x.Name.ToLower().Trim().StartsWith(prefixNameIdentities.ToLower().Trim())).ToList();

            userAF.HasAdmin = identitiesUser.Any(x => x.Name.ToLower().Contains(administratorGroup.ToLower()));

            if (!identitiesUser.Any())
            {
                throw new PortalException("Usuário não possui permissão de acessar o sistema");
            }

            userAF.Menus = _menuService.FindAll().ToList();

            FWLog.DoLog(LogLevel.DEBUG, $"Identidades filtradas {windowsidentity.Name}: {identitiesUser.Select(x => x.Name).ToArray()} Count{identitiesUser.Count}");

            // Stored rows are fetched for all filtered identities at once, so a permission granted
            // to any of the user's groups counts for the user.
            var permissions = _permissionIdentityService.GetBySecList(identitiesUser).ToList();

            userAF.Groups = identitiesUser.Select(x => x.Name).ToList();

            foreach (var menu in userAF.Menus)
            {
                if (!userAF.HasAdmin)
                {
                    foreach (var permission in menu.PermissionsList)
                    {
                        if (permissions.Any(x => x.PermissionId == permission.ID))
                        {
                            permission.HasPermission = true;
                        }
                    }
                }
                else
                {
                    menu.PermissionsList.ForEach(x =>
                    {
                        x.HasPermission = true;
                    });
                }

                // A menu with no guarding object gets AFSecurityRights.All. Otherwise the rights
                // come from the object's entry for the first filtered identity only, and admins
                // are raised to All after the value is logged.
                AFSecurity objectSecurity = GetObjectSecurityByMenu(menu);
                SecurityAF securityAF = null;
                if (objectSecurity == null)
                {
                    securityAF = SecurityAFMapper.AFSecurityRightsToSecurityAF(AFSecurityRights.All, menu.SecurityItem);
                }
                else
                {
                    var securityEntry = objectSecurity.GetSecurityEntries().FirstOrDefault(x => x.Identity.ID == identitiesUser.FirstOrDefault()?.ID);

                    AFSecurityRights afSecurityRights = securityEntry.Rights;
                    FWLog.DoLog(LogLevel.DEBUG, $"Menu:{menu.Name} do usuário: Rights: {afSecurityRights}");

                    if (userAF.HasAdmin)
                        afSecurityRights = AFSecurityRights.All;

                    securityAF = SecurityAFMapper.AFSecurityRightsToSecurityAF(afSecurityRights, menu.SecurityItem);
                }

                menu.SetPermissions(securityAF);
            }

            // The check runs after SetPermissions because CanRead is derived from the AF rights
            // mapped above, not from the stored permission flags.
            if (!userAF.Menus.Any(x => x.Permissions.CanRead) && !userAF.HasAdmin)
            {
                throw new PortalException("Usuário não possui permissão de acessar o sistema");
            }

            return userAF;
        }

        /// <summary>
        /// Searches Active Directory in the configured domain by display name, login
        /// (sAMAccountName) or e-mail, using a filled-in UserPrincipal as the query. Any exception
        /// is logged and swallowed, and the User filled so far is returned. It may be empty.
        /// </summary>
        public User GetUserFromAD(string value, ADSearch searchType)
        {
            User userFoundActivePerson = new User();
            try
            {
                string domain = FileConfig.ConfigFile.GetAppSetting("DomainName");

                var culture = new CultureInfo("pt-BR");
                using (var context = new PrincipalContext(ContextType.Domain, domain))
                {
                    UserPrincipal user = new UserPrincipal(context);
                    switch (searchType)
                    {
                        case ADSearch.Name:
                            user.DisplayName = value;
                            break;
                        case ADSearch.Login:
                            user.SamAccountName = value;
                            break;
                        case ADSearch.Email:
                            user.EmailAddress = value;
                            break;
                        default:
                            break;
                    }

                    using (var searcher = new PrincipalSearcher(user))
                    using (PrincipalSearchResult<Principal> result = searcher.FindAll())
                    {
                        // No match is only logged; the method then returns an empty User.
                        if (result.Count() == 0)
                        {
                            FWLog.DoLog("Matricula " + value + " não encontrada!");
                        }

                        foreach (Principal p in result)
                        {

                            System.DirectoryServices.DirectoryEntry de = p.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry;

                            // givenName and sn are lower-cased, joined by a space and title-cased
                            // with pt-BR rules; for example "ABC" and "DEF" give "Abc Def". When
                            // several principals match, each one overwrites the fields, so the
                            // last one enumerated wins.
                            userFoundActivePerson.UserName = culture.TextInfo.ToTitleCase(de.Properties["givenName"].Value.ToString().ToLower() + " " + de.Properties["sn"].Value.ToString().ToLower());
                            if (de.Properties["mail"] != null && de.Properties["mail"].Count > 0)
                            {
                                userFoundActivePerson.Email = de.Properties["mail"].Value.ToString();
                                userFoundActivePerson.Login = userFoundActivePerson.Email.Split(new string[] { "@" }, StringSplitOptions.None).FirstOrDefault();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, FWLog.GetFullStackTrace(ex));
            }

            return userFoundActivePerson;
        }

        /// <summary>
        /// Checks a named permission on a named menu against the stored rows for all of the user's
        /// AF identities. Returns false when the login, menu or permission cannot be resolved.
        /// Administrator status plays no part here. Missing menus and permissions are logged.
        /// </summary>
        public bool HasPermission(string userLogin, string permissionName, string menuName)
        {
            bool hasPermission = false;
            WindowsIdentity windowsIdentity = GetWindowsIdentityByUserLogin(userLogin);
            var menuAF = _menuService.GetByName(menuName);
            var permission = menuAF?.PermissionsList.FirstOrDefault(x => x.Name == permissionName);

            if (windowsIdentity != null && menuAF != null && permission != null)
            {
                IList<AFSecurityIdentity> identitiesUser = AFSecurity.GetUserIdentities(GetPISystem(), windowsIdentity);

                var permissions = _permissionIdentityService.GetBySecList(identitiesUser).ToList();

                if (permissions.Any(x => x.PermissionId == permission.ID))
                {
                    hasPermission = true;
                }
            }

            if (permission == null && menuAF != null) FWLog.DoLog("Permissão " + permissionName + " não foi encontrada no menu " + menuName);
            if (menuAF == null) FWLog.DoLog("Menu " + menuName + " não foi encontrado!.");

            return hasPermission;
        }

        /// <summary>
        /// Resolves a login to a WindowsIdentity. It tries the login as a sAMAccountName and then
        /// as a user principal name, in the directory context of the current process user. It
        /// returns null for a null or empty login, or when no principal is found.
        /// </summary>
        public WindowsIdentity GetWindowsIdentityByUserLogin(string login)
        {
            WindowsIdentity windowsIdentity;

            if (!string.IsNullOrEmpty(login))
            {

                using (var user = UserPrincipal.FindByIdentity(UserPrincipal.Current.Context, IdentityType.SamAccountName, login)
                                 ?? UserPrincipal.FindByIdentity(UserPrincipal.Current.Context, IdentityType.UserPrincipalName, login))
                    windowsIdentity = user == null ? null : new WindowsIdentity(user.UserPrincipalName);
            }
            else
            {
                return null;
            }

            return windowsIdentity;
        }

        #endregion

        #region Share - Portal
        /// <summary>
        /// Collects e-mail addresses for the users mapped to the first identity whose name matches
        /// identityName. Each user's AccountDisplayName is split on the backslash, and the second
        /// part is looked up in Active Directory as a login. Users without an e-mail are skipped.
        /// </summary>
        public List<Email> GetSecurityIdentityEmails(string identityName)
        {
            List<Email> emails = new List<Email>();
            GetSecurityIdentitiesWithUserNames(identityName).FirstOrDefault()?.Users.ForEach(x =>
            {
                User user = GetUserFromAD(x.AccountDisplayName.Split(new char[] { '\\' })[1], ADSearch.Login);
                if (!string.IsNullOrWhiteSpace(user?.Email))
                {
                    emails.Add(new Email()
                    {
                        UserName = user.UserName,
                        TextEmail = user.Email
                    });
                }
            });

            return emails;
        }

        public string GetCurrentUserName()
        {
            string userIdentity = HttpContext.Current?.User?.Identity?.Name;
            string name = "";

            if (string.IsNullOrWhiteSpace(userIdentity))
            {
                userIdentity = _authorizeService.GetWindowsIdentity().Name;
            }

            if (!string.IsNullOrWhiteSpace(userIdentity))
            {
                userIdentity = userIdentity.Split(new char[] { '\\' })[1];

                name = GetUserFromADByLogon(userIdentity);
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = userIdentity;
                }
            }

            return name;
        }

        /// <summary>
        /// Like GetUserFromAD with a login search, but returns only the title-cased full name. It
        /// returns "" when nothing matches or an exception is logged; with several matches, the
        /// last one wins.
        /// </summary>
        public string GetUserFromADByLogon(string logon)
        {
            string name = "";
            try
            {
                string domain = FileConfig.ConfigFile.GetAppSetting("DomainName");

                var culture = new CultureInfo("pt-BR");
                using (var context = new PrincipalContext(ContextType.Domain, domain))
                {
                    UserPrincipal user = new UserPrincipal(context);
                    user.SamAccountName = logon;

                    using (var searcher = new PrincipalSearcher(user))
                    using (PrincipalSearchResult<Principal> result = searcher.FindAll())
                    {
                        if (result.Count() == 0)
                        {
                            FWLog.DoLog("Matricula " + logon + " não encontrada!");
                        }

                        foreach (Principal p in result)
                        {

                            System.DirectoryServices.DirectoryEntry de = p.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry;

                            name = culture.TextInfo.ToTitleCase(de.Properties["givenName"].Value.ToString().ToLower() + " " + de.Properties["sn"].Value.ToString().ToLower());
                            if (de.Properties["mail"] != null && de.Properties["mail"].Count > 0)
                            {
                                string email = de.Properties["mail"].Value.ToString();
                                string login = email.Split(new string[] { "@" }, StringSplitOptions.None).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.ERROR, FWLog.GetFullStackTrace(ex));
            }

            return name;
        }

        /// <summary>
        /// Reports whether the current Windows user is mapped to an identity matching identityName,
        /// using the same prefix and substring filter as GetSecurityIdentityAFs.
        /// </summary>
        public bool HasIdentityPermission(string identityName)
        {
            bool hasIdentityPermission = false;

            WindowsIdentity windowsIdentity = _authorizeService.GetWindowsIdentity();

            AFDatabase database = GetDatabaseAF();
            AFSecurity.ClearSecurityRightsCache(GetPISystem());

            string prefixNameIdentities = AFConfig.Config.GetAppSetting("PrefixNameIdentity");
            prefixNameIdentities = prefixNameIdentities == "*" ? "" : prefixNameIdentities;

            var securityIdentities = database.Security.GetSecurityEntries()
                .Select(ent => ent.Identity).Cast<AFSecurityIdentity>().ToList()
                .Where(x => x.Name.ToLower().Contains(identityName.ToLower()) && x.Name.ToLower().StartsWith(prefixNameIdentities.ToLower()))
                .Select(identity => SecurityIdentityMapper.AFSecurityIdentityToSecurityIdentityAF(identity))
                .ToList();

            securityIdentities.ForEach(x =>
            {
                x.Users.ForEach(z =>
                {
                    if (z.AccountDisplayName == windowsIdentity.Name)
                    {
                        hasIdentityPermission = true;
                    }
                });
            });

            return hasIdentityPermission;
        }
        #endregion
    }
}
