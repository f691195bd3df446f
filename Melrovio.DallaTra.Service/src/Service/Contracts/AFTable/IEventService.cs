/*
 * Adds no members; all of them come from ITableBase<Event>.
 */
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IEventService : ITableBase<Event>
    {
    }
}
