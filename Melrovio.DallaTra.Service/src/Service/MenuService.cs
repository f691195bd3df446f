using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Menu Service
    /// </summary>
    public class MenuService : TableService, IMenuService
    {
        /// <summary>
        /// Path of the XML table definition for menus, relative to the application root.
        /// </summary>
        private string nameFileXML = "~/TabelasXML/SGP Hidrato - Menus.xml";

        private readonly IPermissionService _permissionService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="permissionService">IPermission Service</param>
        public MenuService(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        /// <summary>
        /// caminho da tabela de MenuAF
        /// </summary>
        /// <returns></returns>
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        /// <summary>
        /// Seleciona todos os menus
        /// </summary>
        /// <returns>Lsita de menus</returns>
        public IEnumerable<MenuAF> FindAll()
        {
            // The menus are filled with permissions before filtering, so deleted menus also get
            // their lists.
            IEnumerable<MenuAF> listMenus = GetAll<MenuAF>();
            IEnumerable<Permission> listPermissions = _permissionService.FindAll();
            // If GetAll defers creation of the items, the permissions set here are lost on the
            // next enumeration; returning a materialised list avoids that.
            foreach (MenuAF menu in listMenus)
            {
                // Matches on IDItem, which Create sets equal to ID; a menu with no permission gets
                // an empty list, never null.
                menu.PermissionsList = listPermissions.Where(x => x.MenuId == menu.IDItem).ToList();
            }
            return listMenus.Where(x => !x.Delete).OrderBy(x => x.Name);
        }

        /// <summary>
        /// Obtêm uma variavel por nome
        /// </summary>
        /// <param name="name">Nome da variavel</param>
        /// <returns>Caso encontre retorna a variavel. Caso contrário retorna nulo</returns>
        public MenuAF GetByName(string name)
        {
            //Seleciona a menu filtrando pelo nome
            var menu = GetAll<MenuAF>().FirstOrDefault(x => x.Name == name && !x.Delete);

            IEnumerable<Permission> listPermissions = _permissionService.FindAll();

            if (menu != null) menu.PermissionsList = listPermissions.Where(x => x.MenuId == menu.IDItem).ToList();

            return menu;
        }

        /// <summary>
        /// Obtém uma variavel por Id
        /// </summary>
        /// <param name="idMenuAF">Id da variavel</param>
        /// <returns>Caso encontre retorna a variavel. Caso contrário retorna nulo</returns>
        public MenuAF GetById(Guid idMenuAF)
        {
            // Goes through FindAll, so deleted menus are never found and every call reloads all
            // menus and permissions.
            return FindAll().Where(x => x.IDItem.Equals(idMenuAF)).FirstOrDefault();
        }

        /// <summary>
        /// Obtém um item por Nome e diferente do Id especificado
        /// </summary>
        /// <param name="name">Nome da variavel</param>
        /// <param name="id">Id a ser comparado</param>
        /// <returns>Caso encontre retorna a variavel. Caso contrário retorna nulo</returns>
        public MenuAF GetByNameAndDifferenceId(string name, Guid id)
        {
            // Compares ID rather than IDItem; both hold the same value for menus made by Create.
            return FindAll().Where(x => x.Name.Equals(name) && x.ID != id && !x.Delete).FirstOrDefault();
        }

        /// <summary>
        /// Método para a realizar a busca menu
        /// </summary>
        /// <param name="request">Parâmetros para a realizar a busca</param>
        /// <param name="totalRecords">Total de registros encontrados</param>
        /// <param name="filterRecords">Total de registros filtrados</param>
        /// <returns>Coleção de menu filtradas</returns>
        public IEnumerable<MenuAF> GetByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            return GetRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();
        }

        /// <summary>
        /// Método para a realizar a busca menu
        /// </summary>
        /// <param name="request">Parâmetros para a realizar a busca</param>
        /// <param name="totalRecords">Total de registros encontrados</param>
        /// <param name="filterRecords">Total de registros filtrados</param>
        /// <returns>Coleção de menu filtradas</returns>
        private IEnumerable<MenuAF> GetRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
        {
            // The loaded table is discarded; the call only ensures the table is read.
            GetDataTable();

            List<MenuAF> menus = FindAll().ToList();

            // Both counts are equal because the request is not applied.
            totalRecords = menus.Count();
            filterRecords = menus.Count();

            return menus.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Cria uma variavel
        /// </summary>
        /// <param name="menuAF">Nova variavel</param>
        public void Create(MenuAF menuAF)
        {
            // Create always generates a new ID, so any ID supplied by the caller is replaced.
            menuAF.ID = Guid.NewGuid();

            //Caso exista algum item com o mesmo nome, lança a excessão
            if (FindAll().ToList().Any(x => x.Name == menuAF.Name))
            {
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityByNameAndTypeEquip(menuAF.Name.ToString(), "menu"));
            }

            //Seta um novo Id ao item
            menuAF.IDItem = menuAF.ID;

            //Caso exista alguma variável com o mesmo id, lança a excessão
            if (GetById(menuAF.IDItem) != null)
            {
                // The message receives the name rather than the id.
                throw new ExistingEntityByIdException(
                    MessageException.ExistingEntityById(menuAF.Name.ToString(), "menu"));
            }

            var dt = GetDataTable();

            DataRow newRow = dt.NewRow();

            SetFieldsMenuAF(newRow, menuAF);

            dt.Rows.Add(newRow);

            // The added row is only stored once the asset database is checked in.
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Edita uma variavel
        /// </summary>
        /// <param name="menuAF">Variavel que será editada</param>
        public void Edit(MenuAF menuAF)
        {
            //Caso exista algum item diferente do atual com o mesmo nome, lança a excessão
            if (FindAll().ToList().Any(x => x.IDItem != menuAF.IDItem && x.Name == menuAF.Name))
            {
                throw new ExistingEntityByIdException(
                       MessageException.ExistingEntityByNameAndTypeEquip(menuAF.Name.ToString(), "menu"));
            }

            var dtMenu = GetDataTable();

            // The row is found by the model, so the menu must already exist in the table.
            var row = GetById(dtMenu, menuAF, GetTableXML());

            MenuMapper.MenuToRow(menuAF, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Deleta uma variavel
        /// </summary>
        /// <param name="menuAFId">Id da variavel</param>
        public void Delete(Guid menuAFId)
        {
            DataTable dtMenu = GetDataTable();

            // Only live menus are found; an id of a deleted or unknown menu yields null, which is
            // reported as not found.
            MenuAF menuAF = GetById(menuAFId) ?? throw new ItemNotFoundException(MessageException.NotFound(menuAFId, "menu"));
            menuAF.Delete = true;

            DataRow row = GetById(dtMenu, menuAF, GetTableXML());

            MenuMapper.MenuToRow(menuAF, GetTableXML(), row);

            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Seta as configuração de menu
        /// </summary>
        /// <param name="menuRow">Linha que deve ser configurada</param>
        /// <param name="menuAF">Menu</param>
        private void SetFieldsMenuAF(DataRow menuRow, MenuAF menuAF)
        {
            TableXML tableXML = GetTableXML();

            MenuMapper.MenuToRow(menuAF, tableXML, menuRow);
        }
    }
}
