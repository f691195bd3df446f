/*
 * Searches the Active Directory domain of the current machine for enabled user accounts, using
 * UserPrincipal query-by-example filters. Matches are converted with SecurityMappingAFMapper. The
 * context, searcher and result set are disposed by using blocks after the results have been turned
 * into a list.
 */
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service
{
    public class UserService : IUserService
    {
        /// <summary>
        /// Method responsible for obtaining user information in the domain
        /// </summary>
        /// <param name="query">Nome ou e-mail do usuário</param>
        /// <returns></returns>
        public List<SecurityMappingAF> GetDomainUsers(string query)
        {
            using (var context = new PrincipalContext(ContextType.Domain))
            {
                var up = new UserPrincipal(context)
                {
                    DisplayName = "*" + query + "*",
                    Enabled = true
                };

                using (var searcher = new PrincipalSearcher(up))
                using (var result = searcher.FindAll())
                {
                    var list = result.Cast<UserPrincipal>();

                    // Results are sorted by surname. They are then filtered again on Name,
                    // ignoring case, and are fully built before the using blocks dispose the
                    // result set.
                    var users = list.OrderBy(x => x.Surname).ToList().Where(x => x.Name.ToUpper().Contains(query.ToUpper())).Select(user => SecurityMappingAFMapper.UserPrincipalToSecurityMappingAF(user)).ToList();

                    return users;
                }
            }
        }

        /// <summary>
        /// Method to search users by login
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public string GetDomainUsersByLogin(string login)
        {
            using (var context = new PrincipalContext(ContextType.Domain))
            {
                var up = new UserPrincipal(context)
                {
                    SamAccountName = login + "*",
                    Enabled = true
                };

                using (var searcher = new PrincipalSearcher(up))
                using (var result = searcher.FindAll())
                {
                    var list = result.Cast<UserPrincipal>();

                    // Returns the mapped Name of the first match in surname order, or null when
                    // nothing matches.
                    return list.OrderBy(x => x.Surname).ToList().Select(x => SecurityMappingAFMapper.UserPrincipalToSecurityMappingAF(x)).FirstOrDefault()?.Name;
                }
            }
        }
    }
}
