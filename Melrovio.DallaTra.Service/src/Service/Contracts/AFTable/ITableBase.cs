/*
 * Generic CRUD contract for types derived from Table: list all, get by Guid, by name, or by name
 * while excluding a given Guid, then create, edit and delete by Guid.
 */
using System;
using System.Collections.Generic;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFTable
{
    public interface ITableBase<T>
        where T : Table
    {
        IEnumerable<T> FindAll();

        T GetById(Guid id);

        T GetByName(String name);

        T GetByNameAndDifferenceId(String name, Guid id);

        void Create(T entityRow);

        void Edit(T entityRow);

        void Delete(Guid entityRowId);
    }
}
