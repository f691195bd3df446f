/*
 * Motive table contract that adds a get-or-create by name under an area Guid.
 */
using System;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IMotiveService : ITableBase<Motive>
    {
        Motive GetOrCreateByName(String name, Guid areaId);
    }
}
