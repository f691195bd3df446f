/*
 * Manages links between permissions and security identities, kept as rows of an AF table described
 * by an XML layout file. Reads use the inherited GetAll. FindAll drops rows flagged Delete and
 * sorts by Name, and the lookups filter that list, including GetBySecList, which matches entries
 * to AF security identities by identity name. Create and Edit fill table rows through
 * PermissionIdentityMapper and check in the AF database. Delete removes the row from the DataTable
 * outright, and DeleteByIdentityName repeats that for every link of one identity, checking in once
 * per row.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log;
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
    public class PermissionIdentityService : TableService, IPermissionIdentityService
    {
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Permissão_Identidade.xml";
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        public IEnumerable<PermissionIdentity> FindAll()
        {
            return this.GetAll<PermissionIdentity>()
                .ToList()
                .Where(x => x.Delete == false)
                .OrderBy(x => x.Name);
        }

        public PermissionIdentity GetById(Guid idPermissionIdentity)
        {
            return FindAll()
                .Where(x => x.ID.Equals(idPermissionIdentity))
                .FirstOrDefault();
        }

        /// <summary>
        /// Exact, case-sensitive match on IdentityName. Returns an empty list when the identity has
        /// no live links.
        /// </summary>
        public IEnumerable<PermissionIdentity> GetByIdentityName(string identityName)
        {
            IEnumerable<PermissionIdentity> permissionIdentities = FindAll();

            return permissionIdentities.Where(x => x.IdentityName.Equals(identityName) && x.Delete == false).ToList();
        }

        /// <summary>
        /// Keeps entries whose IdentityName equals the Name of any given AF identity; for example,
        /// identities [Operators, Admins] select links for either one. Each entry is tested against
        /// the whole list, so the cost grows with both sizes. Distinct relies on
        /// PermissionIdentity's own equality.
        /// </summary>
        public IEnumerable<PermissionIdentity> GetBySecList(IList<AFSecurityIdentity> aFSecurityIdentities)
        {
            return FindAll()
                    .Where(x => aFSecurityIdentities.Any(z => z.Name == x.IdentityName))
                    .Distinct().ToList().Where(x => x.Delete == false);
        }

        /// <summary>
        /// Returns the first live entry with this exact Name, or null.
        /// </summary>
        public PermissionIdentity GetByName(string name)
        {
            var resultado =  FindAll().Where(x => x.Name.Equals(name) && x.Delete == false);
            if (resultado == null)
                return null;
            return resultado
                .FirstOrDefault();
        }
        /// <summary>
        /// Finds another live entry with the same Name, ignoring the entry that has the given ID.
        /// </summary>
        public PermissionIdentity GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll()
                .Where(
                x => x.Name.Equals(name) &&
                x.ID != id &&
                x.Delete == false)
                .FirstOrDefault();
        }

        public void Create(PermissionIdentity permissionIdentity)
        {
            // Verificação de existência do PermissionIdentity
            permissionIdentity.ID = Guid.NewGuid();

            // An entry counts as a duplicate when the same PermissionId is already linked to the
            // same IdentityName. Names play no part in this check.
            if (FindAll().ToList().Any(
                x => x.PermissionId == permissionIdentity.PermissionId &&
                x.IdentityName == permissionIdentity.IdentityName)) {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityByNameAndTypeEquip(permissionIdentity.Name.ToString(), "PermissionIdentity"));
            }
            
            if (this.GetById((Guid)permissionIdentity.ID) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(permissionIdentity.Name.ToString(), "causa"));
            }

            DataTable permissionIdentityDataTable = this.GetDataTable();

            // Detached row; it is added to the table only after the mapper fills it.
            var permissionIdentityRow = permissionIdentityDataTable.NewRow();

            SetFieldsPermissionIdentity(permissionIdentityRow, permissionIdentity);

            permissionIdentityDataTable.Rows.Add(permissionIdentityRow);

            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            // Check-in commits the new row to the AF server.
            afDatabase.CheckIn();
        }

        public void Edit(PermissionIdentity permissionIdentity)
        {
            // Same pair rule as Create, skipping this entry's own row. ID must have a value.
            if (FindAll().ToList().Any(
                x => x.ID != permissionIdentity.ID.Value &&
                x.PermissionId == permissionIdentity.PermissionId &&
                x.IdentityName == permissionIdentity.IdentityName))
            {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityByNameAndTypeEquip(permissionIdentity.Name.ToString(), "PermissionIdentitye"));
            }

            DataTable permissionIdentityDataTable = this.GetDataTable();
            
            // Base-class lookup of the existing row, which the mapper then overwrites in place.
            var permissionIdentityRow = GetById(permissionIdentityDataTable, permissionIdentity, new PermissionIdentityService().GetTableXML());
           PermissionIdentityMapper.PermissionIdentityToRow(permissionIdentity, GetTableXML(), permissionIdentityRow);
            
            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }

        public void Delete(Guid permissionIdentityId)
        {
            DataTable permissionIdentityDataTable = this.GetDataTable();
            // Only live entries are found, so the ID must belong to one; otherwise
            // permissionIdentity is null here.
            PermissionIdentity permissionIdentity = this.GetById(permissionIdentityId);

            permissionIdentity.Delete = true;
            var permissionIdentityRow = GetById(permissionIdentityDataTable, permissionIdentity, new PermissionIdentityService().GetTableXML());

            PermissionIdentityMapper.PermissionIdentityToRow(permissionIdentity, GetTableXML(), permissionIdentityRow);
            // Row.Delete only marks the row. AcceptChanges then drops it from the DataTable, so
            // the check-in that follows saves the table without it, unlike the soft delete in the
            // other services.
            permissionIdentityRow.Delete();
            permissionIdentityDataTable.AcceptChanges();
            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }

        /// <summary>
        /// Deletes each link of the identity one at a time. Every Delete reloads the table and
        /// checks in, so n links cost n check-ins. Entries without an ID are skipped, and if none
        /// are found nothing happens.
        /// </summary>
        public void DeleteByIdentityName(string identityName)
        {
            var permissionIdentities = GetByIdentityName(identityName);
            foreach (PermissionIdentity permissionIdentity in permissionIdentities)
            {
                if (permissionIdentity.ID.HasValue)
                {
                    Delete(permissionIdentity.ID.Value);
                }
            }
        }

        private void SetFieldsPermissionIdentity(DataRow permissionIdentityRow, PermissionIdentity permissionIdentity)
        {
            // The layout comes from a new instance that points at the same XML file.
            TableXML tablePermissionIdentityXML = new PermissionIdentityService().GetTableXML();
            PermissionIdentityMapper.PermissionIdentityToRow(permissionIdentity, tablePermissionIdentityXML, permissionIdentityRow);
        }
    }
}
