/*
 * Adds no members; all of them come from ITableBase<Component>.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IComponentService : ITableBase<Component>
    {
    }
}
