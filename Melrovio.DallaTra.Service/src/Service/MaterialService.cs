using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Util;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Service que representa as operações no arquivo xml da tabela material
    /// </summary>
    public class MaterialService : TableService
    {
        /// <summary>
        /// Path of the XML table definition for materials; the leading tilde marks it as relative
        /// to the application root, so it only resolves where the base class maps such paths.
        /// </summary>
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Material.xml";

        /// <summary>
        /// caminho da tabela de Material
        /// </summary>
        /// <returns></returns>
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        /// <summary>
        /// retorna todas as materiais
        /// </summary>
        /// <returns></returns>
        public DataTable GetFilterDataTable()
        {
            // Returns every row, deleted ones included, since no filter is applied here.
            return GetDataTable();
        }

        /// <summary>
        /// Get Materials
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Material> GetMaterials()
        {
            //Get list and filter
            return GetAll<Material>().Where(x => !x.Delete).OrderBy(x => x.Name);
        }

        /// <summary>
        /// Get material by ID
        /// </summary>
        /// <param name="id">Id of material</param>
        /// <returns>If found success returns Material. If not found returns null</returns>
        public Material GetMaterialByID(Guid id)
        {
            //Get list and filter
            return GetAll<Material>().Where(x => x.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Get material by name
        /// </summary>
        /// <param name="name">Name of material</param>
        /// <returns>If found success returns Material. If not found returns null</returns>
        public Material GetMaterialByName(string name)
        {
            //Get list and filter
            return GetAll<Material>().Where(x => x.Name.Equals(name) && !x.Delete).FirstOrDefault();
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public Material GetMaterialsByNameAndDifferenceId(string name, Guid id)
        {
            //Get list and filter
            return GetAll<Material>().Where(x => x.Name.Equals(name) && x.ID != id && !x.Delete).FirstOrDefault();
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="search">Search model</param>
        /// <param name="totalRecords">Count total record</param>
        /// <param name="filterRecords">Count filter record</param>
        /// <returns></returns>
        public IEnumerable<Material> GetMaterialsByRequest(SearchEvent search, out int totalRecords,
                                                            out int filterRecords)
        {
            // Distinct compares Material instances as the type defines equality; with reference
            // equality it removes nothing, because each call builds a fresh list.
            return GetMaterialsRowsByRequest(search, out totalRecords, out filterRecords).Distinct().ToList();
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="search">Search model</param>
        /// <param name="totalRecords">Count total record</param>
        /// <param name="filterRecords">Count filter record</param>
        /// <returns></returns>
        public IEnumerable<Material> GetMaterialsRowsByRequest(SearchEvent search, out int totalRecords,
                                                                out int filterRecords)
        {
            // The returned table is discarded; the call only loads the table before the list is
            // read.
            GetDataTable();

            var materials = GetMaterials().ToList();
            // Both counts are the same number, because the search model is not applied; with 12
            // live materials both out values are 12.
            totalRecords = materials.Count();
            filterRecords = materials.Count();
            return materials.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="material">material</param>
        public void Create(Material material)
        {
            // The new ID is assigned before the checks, so the ID check below tests a freshly
            // generated Guid rather than one from the caller.
            material.ID = Guid.NewGuid();
            // Name match is exact and case sensitive, and deleted materials are ignored, so a name
            // freed by a soft delete can be reused.
            if (GetMaterialByName(material.Name) != null)
            {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityByName(material.Name.ToString(), "material"));
            }

            if (GetMaterialByID(material.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityById(material.ID.ToString(), "material"));
            }

            var dtMaterial = GetDataTable();

            var newRow = dtMaterial.NewRow();

            SetFieldsMaterial(newRow, material);

            dtMaterial.Rows.Add(newRow);

            // Rows added to the table are only persisted by this check-in; without it the new row
            // is not saved to the asset database.
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Edit
        /// </summary>
        /// <param name="material">material</param>
        public void Edit(Material material)
        {
            // Requires material.ID to have a value; a null ID throws InvalidOperationException
            // before the duplicate check.
            if (GetMaterialsByNameAndDifferenceId(material.Name, material.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityByName(material.Name.ToString(), "material"));
            }

            var dtMaterial = GetDataTable();

            // The row is located from the model, so it must already exist in the table.
            var row = GetById(dtMaterial, material, GetTableXML());

            MaterialMapper.MaterialToRow(material, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="id">Material ID</param>
        public void Delete(Guid id)
        {
            // The table is loaded before the lookup so the row found below belongs to this same
            // table instance.
            DataTable dtMaterial = GetDataTable();

            // GetMaterialByID also returns materials already marked deleted, so deleting twice
            // just rewrites the flag; an unknown id yields null and is reported as not found.
            Material material = GetMaterialByID(id) ?? throw new ItemNotFoundException(MessageException.NotFound(id, "material"));
            material.Delete = true;

            DataRow row = GetById(dtMaterial, material, GetTableXML());

            MaterialMapper.MaterialToRow(material, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Set Fields Material
        /// </summary>
        /// <param name="newRow">Row Table</param>
        /// <param name="material">Material Object</param>
        public void SetFieldsMaterial(DataRow newRow, Material material)
        {
            // Shared by Create to map the model onto a new, not yet added row.
            TableXML tableXML = GetTableXML();

            MaterialMapper.MaterialToRow(material, tableXML, newRow);
        }
    }
}
