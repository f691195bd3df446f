/*
 * Stores menu permissions as rows of an AF table described by an XML layout file and supports
 * lookup, create, edit and soft delete. FindAll hides rows flagged Delete and sorts by Name. The
 * other lookups query GetAll directly and apply their own filters, so GetById also returns
 * soft-deleted permissions. A permission's name only has to be unique within its menu. Writes fill
 * rows through PermissionMapper, add or update them in the DataTable, and then check in the AF
 * database.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using OSIsoft.AF;
using Melrovio.DallaTra.Service.ModelMapper;

namespace Melrovio.DallaTra.Service.Service
{
    public class PermissionService : TableService, IPermissionService
    {
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Permissão.xml";
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        public IEnumerable<Permission> FindAll()
        {
            return this.GetAll<Permission>()
                .ToList()
                .Where(x => x.Delete == false)
                .OrderBy(x => x.Name);
        }

        /// <summary>
        /// Searches every row, including those flagged Delete, so an ID can still be resolved after
        /// soft deletion.
        /// </summary>
        public Permission GetById(Guid idPermission)
        {
            return this.GetAll<Permission>()
                .ToList()
                .Where(x => x.ID.Equals(idPermission))
                .FirstOrDefault();
        }

        /// <summary>
        /// All live permissions of one menu, in table order rather than by Name.
        /// </summary>
        public IEnumerable<Permission> GetByMenuId(Guid menuId)
        {
            return this.GetAll<Permission>().ToList().Where(x => x.MenuId.Equals(menuId) && x.Delete == false).ToList();
        }

        /// <summary>
        /// First live permission with this exact name in any menu. Names may repeat across menus,
        /// so which one is picked follows table order.
        /// </summary>
        public Permission GetByName(string name)
        {
            var resultado = this.GetAll<Permission>()
                .ToList()
                .Where(x => x.Name.Equals(name) && x.Delete == false);
            if (resultado == null)
                return null;
            return resultado
                .FirstOrDefault();
        }
        /// <summary>
        /// Finds a live permission with the same name but a different ID, regardless of menu.
        /// </summary>
        public Permission GetByNameAndDifferenceId(string name, Guid id)
        {
            return this.GetAll<Permission>()
                .ToList()
                .Where(
                x => x.Name.Equals(name) &&
                x.ID != id &&
                x.Delete == false)
                .FirstOrDefault();
        }

        public void Create(Permission permission)
        {
            // Verificação de existência do Permission
            permission.ID = Guid.NewGuid();

            // A duplicate only when both Name and MenuId match a live permission; for example,
            // "View" may exist once under each menu.
            if (FindAll().ToList().Any(x => x.Name == permission.Name && x.MenuId == permission.MenuId))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(permission.Name.ToString(), "Permissão"));
            }

            // This check covers all rows, soft-deleted ones included, because GetById does not
            // filter them out.
            if (this.GetById((Guid)permission.ID) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(permission.Name.ToString(), "Permissão"));
            }

            DataTable permissionDataTable = this.GetDataTable();

            // Detached row, filled by the mapper before it joins the table.
            var permissionRow = permissionDataTable.NewRow();

            SetFieldsPermission(permissionRow, permission);

            permissionDataTable.Rows.Add(permissionRow);

            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            // Commits the added row to the AF server.
            afDatabase.CheckIn();
        }

        public void Edit(Permission permission)
        {
            // Same name-within-menu rule as Create, excluding this permission's own row. ID must
            // have a value.
            if (FindAll().ToList().Any(x => x.ID != permission.ID.Value && x.Name == permission.Name && x.MenuId == permission.MenuId)) {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(permission.Name.ToString(), "Permissão"));
            }

            DataTable permissionDataTable = this.GetDataTable();
            
            // The existing row is located through the base-class lookup and overwritten in place
            // by the mapper.
            var permissionRow = GetById(permissionDataTable, permission, new PermissionService().GetTableXML());

            PermissionMapper.PermissionToRow(permission, GetTableXML(), permissionRow);
                        
            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }

        /// <summary>
        /// Soft delete: the row stays with Delete set, so FindAll and the filtered lookups stop
        /// returning it. GetById has to find the permission, or the flag assignment below fails on
        /// null.
        /// </summary>
        public void Delete(Guid permissionId)
        {
            DataTable permissionDataTable = this.GetDataTable();
            Permission permission = this.GetById(permissionId);

            permission.Delete = true;

            var permissionRow = GetById(permissionDataTable, permission, new PermissionService().GetTableXML());

            PermissionMapper.PermissionToRow(permission, GetTableXML(), permissionRow);

            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }
        
        private void SetFieldsPermission(DataRow permissionRow, Permission permission)
        {
           
            // The layout is read from a new PermissionService, which points at the same XML file.
            TableXML tablePermissionXML = new PermissionService().GetTableXML();
            PermissionMapper.PermissionToRow(permission, tablePermissionXML, permissionRow);
        }
    }
}
