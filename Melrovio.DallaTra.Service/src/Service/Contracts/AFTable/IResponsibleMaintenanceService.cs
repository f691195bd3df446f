/*
 * Adds no members; all of them come from ITableBase<ResponsibleMaintenance>.
 */
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IResponsibleMaintenanceService : ITableBase<ResponsibleMaintenance>
    {
    }
}
