using Melrovio.DallaTra.Portal.Model.AssetMonitoringSytem;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IMenuService : ITableBase<MenuAF>
    {
    }
}
