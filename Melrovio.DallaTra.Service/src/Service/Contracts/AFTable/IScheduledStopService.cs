/*
 * ScheduledStop table contract that adds FindAllWithEntities beside the FindAll inherited from
 * ITableBase.
 */
using System.Collections.Generic;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IScheduledStopService : ITableBase<ScheduledStop>
    {
        IEnumerable<ScheduledStop> FindAllWithEntities();
    }
}
