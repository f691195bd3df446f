/*
 * Area table contract that adds a lookup by name within the Guid of one line.
 */
using System;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IAreaService : ITableBase<Area>
    {
        
        Area GetByNameAndLineId(String name, Guid lineId);

    }
}
