using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.ModelMapper;
using Util = Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Keeps sub-area rows in a shared asset table and joins each row to its area from the area
    /// service. Records are never removed, only flagged as deleted.
    /// </summary>
    public class SubAreaService : TableService, ISubAreaService
    {
        
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato -SubÁrea.xml";

        private readonly IAreaService _areaService;
        public SubAreaService(IAreaService areaService)
        {
            _areaService = areaService;
        }

        /// <summary>
        /// Obtém o caminho do arquivo.
        /// </summary>
        /// <returns></returns>
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        /// <summary>
        /// Obtém a tabela a ser usada na tela.
        /// </summary>
        /// <returns></returns>
        private DataTable GetFilterDataTable()
        {
            
            return GetDataTable();
           
        }

        /// <summary>
        /// Obtém os dados da SubArea com os dados da Área.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SubArea> FindAll()
        {
            // Deleted rows are still loaded here so each one gets its area. They are filtered out
            // only in the returned sequence.
            var lstResult = GetAll<SubArea>().ToList();
            var lstArea = _areaService.FindAll().ToList();
            foreach (var subArea in lstResult)
            {
                // A sub-area whose area id matches no area keeps a null Area instead of failing.
                var lst = lstArea?.Where(x => x.ID == subArea.IDArea);
                if (lst.Any()) subArea.Area = lst.First();
            }
            // The filter and sort run lazily, so every enumeration of the result repeats them over
            // the list built above.
            return lstResult.Where(x => !x.Delete).OrderBy(x => x.Name);
        }

        /// <summary>
        /// Obtém uma SubArea por id.
        /// </summary>
        /// <param name="idSubArea"></param>
        /// <returns></returns>
        public SubArea GetById(Guid idSubArea)
        {
            var lstSubArea = FindAll();
            var lstArea = _areaService.FindAll().ToList();
            // FindAll already drops deleted rows, so a soft-deleted sub-area is returned as null
            // here.
            var subArea = lstSubArea.Where(x => x.ID.Equals(idSubArea)).FirstOrDefault();
            if(subArea != null)
            {
                var lst = lstArea?.Where(x => x.ID == subArea.IDArea);
                if (lst.Any()) subArea.Area = lst.First();
            }

            return subArea;
        }

        /// <summary>
        /// Obtém os dados da SubArea de um área.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SubArea> GetByIdArea(Guid idArea)
        {
            var lstResult = GetAll<SubArea>().ToList();
            // Unlike FindAll, the results here carry no Area object and keep the stored order.
            return lstResult.Where(x => x.IDArea.Equals(idArea) && !x.Delete).ToList();
        }

        /// <summary>
        /// Obtém uma SubArea pelo nome.
        /// </summary>
        /// <returns></returns>
        public SubArea GetByName(string name)
        {
            var lstSubArea = GetAll<SubArea>();
            var lstArea = _areaService.FindAll().ToList();
            // Name matching uses ordinal, case-sensitive Equals, so names differing only in case
            // count as distinct. A row with a null Name throws here.
            var subArea = lstSubArea.Where(x => x.Name.Equals(name) && !x.Delete).FirstOrDefault();

            if (subArea != null)
            {
                var lst = lstArea?.Where(x => x.ID == subArea.IDArea);
                if (lst.Any()) subArea.Area = lst.First();
            }
            
            return subArea;
        }

        /// <summary>
        /// Obtém uma SubArea pelo nome e a área.
        /// </summary>
        /// <returns></returns>
        public SubArea GetByNameArea(string name, Guid idArea)
        {
            var lstSubArea = GetAll<SubArea>();
            var lstArea = _areaService.FindAll().ToList();
            // The same name may exist under different areas. Create uses this method to reject a
            // duplicate only within one area.
            var subArea = lstSubArea.Where(x => x.Name.Equals(name) && x.IDArea == idArea && !x.Delete).FirstOrDefault();

            if (subArea != null)
            {
                var lst = lstArea?.Where(x => x.ID == subArea.IDArea);
                if (lst.Any()) subArea.Area = lst.First();
            }

            return subArea;
        }

        /// <summary>
        /// Obtém uma SubArea com um outro id.
        /// </summary>
        /// <returns></returns>
        public SubArea GetByNameAndDifferenceId(string name, Guid id)
        {
            var lstResult = GetAll<SubArea>().ToList();
            var lstArea = _areaService.FindAll().ToList();
            // Finds another live record, in any area, that already holds the name. The record with
            // this id is excluded.
            var subArea = lstResult.Where(x => x.Name.Equals(name) && x.ID != id && !x.Delete).FirstOrDefault();
            if (subArea != null)
            {
                var lst = lstArea?.Where(x => x.ID == subArea.IDArea);
                if (lst.Any()) subArea.Area = lst.First();
            }
            return subArea;
        }

        /// <summary>
        /// Cria um subarea no xml.
        /// </summary>
        /// <param name="subArea"></param>
        public void Create(SubArea subArea)
        {
            // The id is assigned before the checks, so a rejected call still leaves a new id on
            // the caller's object.
            subArea.ID = Guid.NewGuid();
            if (GetByNameArea(subArea.Name, Guid.Parse(subArea.IDArea.ToString())) != null)
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityByName(subArea.Name.ToString(), "sub-disciplina"));
            }

            // A freshly generated Guid is expected never to match, so this check only guards an id
            // collision.
            if (GetById(subArea.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityById(subArea.Name.ToString(), "sub-disciplina"));
            }

            var subAreaTable = GetDataTable();

            var newRow = subAreaTable.NewRow();
            SetFieldsSubArea(newRow, subArea);
            subAreaTable.Rows.Add(newRow);
            // Rows are added to the in-memory table and stay unsaved until the AF database
            // check-in below.
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Edita uma SubArea do xml.
        /// </summary>
        /// <param name="subArea"></param>
        public void Edit(SubArea subArea)
        {
            // As in Create, the name must be unique only within the sub-area's area. The record's
            // own ID is skipped, so saving without renaming does not clash with itself.
            if (FindAll().Any(x => x.ID != subArea.ID.Value && x.Name == subArea.Name && x.IDArea == subArea.IDArea))
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityByName(subArea.Name.ToString(), "causa"));
            }
            
            var subAreaTable = GetDataTable();
            // Edit needs a non-null ID, because ID.Value throws when it has no value.
            var row = GetById(subAreaTable, subArea, GetTableXML());
            SubAreaMapper.SubAreaToRow(subArea, GetTableXML(), row);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Remove um Subarea no xml.
        /// </summary>
        /// <param name="subAreaId"></param>
        public void Delete(Guid subAreaId)
        {
            var subAreaTable = GetDataTable();
            // Only live rows are found. Deleting an unknown or already deleted id leaves subArea
            // null, so the next line throws NullReferenceException.
            var subArea = GetById(subAreaId);
            subArea.Delete = true;
            var row = GetById(subAreaTable, subArea, GetTableXML());
            // Soft delete writes the whole record back with the flag set, and the row stays in the
            // table.
            SubAreaMapper.SubAreaToRow(subArea, GetTableXML(), row);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Define a SubArea do xml.
        /// </summary>
        /// <param name="subArea"></param>
        private void SetFieldsSubArea(DataRow subAreaRow, SubArea subArea)
        {
            var tablexml = GetTableXML();
            SubAreaMapper.SubAreaToRow(subArea, tablexml, subAreaRow);
        }
    }
}
