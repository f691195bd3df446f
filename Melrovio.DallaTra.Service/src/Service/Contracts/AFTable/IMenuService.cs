/*
 * Adds no members; all of them come from ITableBase<MenuAF>.
 */
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IMenuService : ITableBase<MenuAF>
    {
    }
}
