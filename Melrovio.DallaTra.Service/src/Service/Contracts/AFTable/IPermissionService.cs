/*
 * Permission table contract with one extra query that returns the permissions for a menu Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface IPermissionService : ITableBase<Permission>
    {
        IEnumerable<Permission> GetByMenuId(Guid menuId);
    }
}
