/*
 * Adds no members; all of them come from ITableBase<FailMode>.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IFailModeService : ITableBase<FailMode>
    {
    }
}
