/*
 * SubArea table contract that adds a lookup by name within an area Guid.
 */
using System;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface ISubAreaService : ITableBase<SubArea>
    {

        SubArea GetByNameArea(String name, Guid idArea);

    }
}
