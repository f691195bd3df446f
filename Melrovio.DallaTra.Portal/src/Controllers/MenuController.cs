/*
 * Serves menu CRUD actions over Web API and, when a menu is created, adds three default
 * permissions for it. Reads, edits and deletes go straight to the injected menu service. Create
 * first stores the menu and then calls AddDefaultPermissions, which finds the stored menu by name
 * and creates read, write and delete permissions through the permission service. Each permission
 * is created inside TryExecute, so if one insert fails it is logged and the other two still run.
 * Errors are logged at FATAL level together with the exception object and turned into 400
 * responses.
 */
using System;
using System.Web.Http;
using System.Web.Http.Results;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class MenuController : ApiController
    {
        /// <summary>
        /// The three services are injected together; the security and permission services are
        /// called only inside AddDefaultPermissions.
        /// </summary>
        private readonly IMenuService _menuService;
        private readonly ISecurityService _securityService;
        private readonly IPermissionService _permissionService;

        public MenuController(IMenuService menuService, ISecurityService securityService, IPermissionService permissionService)
        {
            _menuService = menuService;
            _securityService = securityService;
            _permissionService = permissionService;
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                var menu = _menuService.GetById(id);
                return Json(menu);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var menus = _menuService.FindAll();
                return Json(menus);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(MenuAF menu)
        {
            try
            {
                _menuService.Create(menu);

                // AddDefaultPermissions returns Ok on success and a BadRequestErrorMessageResult
                // only from its catch block, so this pattern match forwards just the failure case.
                // The menu is already stored by then and stays stored when the permissions step
                // fails.
                if (AddDefaultPermissions(menu) is BadRequestErrorMessageResult failed)
                    return failed;
                return Json(menu);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(MenuAF menu)
        {
            try
            {
                _menuService.Edit(menu);
                return Json(menu);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                _menuService.Delete(id);
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message, e);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("addDefaultPermissions")]
        public IHttpActionResult AddDefaultPermissions(MenuAF menu)
        {
            try
            {
                var securityIdentityList = _securityService.GetSecurityIdentityAFs("");
                // Looks the menu up by name so the permissions point at the stored record's
                // IDItem. When no menu has that name, one is created from just the name, with
                // Delete set to false.
                var newMenu = _menuService.GetByName(menu.Name);
                if (newMenu == null)
                {
                    newMenu = new MenuAF()
                    {
                        Name = menu.Name,
                        Delete = false,
                    };
                    _menuService.Create(newMenu);
                }

                // Each permission carries only the menu id and a fixed name; these three names are
                // the defaults that the create action gives every new menu.
                var readPermission = new Permission();
                readPermission.MenuId = newMenu.IDItem;
                readPermission.Name = "Ler";

                var writePermission = new Permission();
                writePermission.MenuId = newMenu.IDItem;
                writePermission.Name = "Escrever";

                var deletePermission = new Permission();
                deletePermission.MenuId = newMenu.IDItem;
                deletePermission.Name = "Excluir";

                // Created one by one through TryExecute, so an exception from any insert is logged
                // and skipped, the remaining inserts still run, and the action still answers Ok.
                TryExecute(delegate
                {
                    _permissionService.Create(readPermission);
                });

                TryExecute(delegate
                {
                    _permissionService.Create(writePermission);
                });
                
                TryExecute(delegate
                {
                    _permissionService.Create(deletePermission);
                });
                
                return Ok("Sucesso!");
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, "Houve um erro no método AddDefaultPermissions!", e);
                return BadRequest("Exceção inesperada: ");
            }
        }

        /// <summary>
        /// Parameterless callback type used to hand a block of code to TryExecute.
        /// </summary>
        delegate void CodeBlock();

        /// <summary>
        /// Runs the block and swallows any exception after logging it, so the caller never sees the
        /// failure and cannot tell whether the block succeeded.
        /// </summary>
        void TryExecute(CodeBlock codeBlock)
        {
            try
            {
                codeBlock();
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, "Houve um erro!", e);
            }
        }
    }
}
