using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Service.Service.Contracts.Regular
{
    /// <summary>
    /// Interface para serviço de usuários.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Busca por usuários no AD.
        /// </summary>
        List<SecurityMappingAF> GetDomainUsers(string query);

        /// <summary>
        /// Busca por usuários no AD pelo login
        /// </summary>
        string GetDomainUsersByLogin(string login);
    }
}
