/*
 * Offers Web API actions for permissions: get, list, create, batch create, edit, delete and lookup
 * by menu id. The controller takes no dependencies. Each action builds a fresh PermissionService
 * for its call, so no service instance is shared between requests or between the items of a batch.
 * Failures are logged at FATAL level and returned as 400 responses. The write actions pass an
 * ExistingEntityByIdException message through to the caller; every other failure gets a generic
 * text.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.CustomException;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class PermissionController : ApiController
    {
        /// <summary>
        /// Parameterless constructor, so the framework can build the controller without any
        /// dependency registration.
        /// </summary>
        public PermissionController()
        {
        }

        public IHttpActionResult get(Guid id)
        {
            try
            {
                var perm = new PermissionService().GetById(id);
                return Json(perm);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("list")]
        public IHttpActionResult list()
        {
            try
            {
                var perms = new PermissionService().FindAll();
                return Json(perms);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("create")]
        public IHttpActionResult create(Permission permission)
        {
            try
            {
                new PermissionService().Create(permission);
                return Json(permission);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("createList")]
        public IHttpActionResult createList(List<Permission> permissions)
        {
            try
            {
                // Collects, in request order, only the permissions whose Create returned without
                // throwing.
                var permissionsCreated = new List<Permission>();
                // Items are created one at a time. If one throws, the loop stops, the earlier
                // items remain created, and the caller gets a 400 instead of the partial list. A
                // null list throws on iteration and lands in the generic handler.
                foreach (var permission in permissions)
                {
                    new PermissionService().Create(permission);
                    permissionsCreated.Add(permission);
                }
                // Reached only when every item was created, so on success it holds the same items
                // as the request.
                return Json(permissionsCreated);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpPost]
        [ActionName("edit")]
        public IHttpActionResult edit(Permission permission)
        {
            try
            {
                new PermissionService().Edit(permission);
                return Json(permission);
            }
            catch (ExistingEntityByIdException e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        public IHttpActionResult delete(Guid id)
        {
            try
            {
                new PermissionService().Delete(id);
                return Json(id);
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.FATAL, e.Message);
                return BadRequest("Exceção inesperada.");
            }
        }

        [HttpGet]
        [ActionName("getByMenuId")]
        public IHttpActionResult getByMenuId(Guid id)
        {
            try
            {
                // Returns whatever the service finds for the given menu id, serialized as JSON.
                var permissions = new PermissionService().GetByMenuId(id);
                return Json(permissions);
            }
            catch (Exception e)
            {
                // Unlike the other actions, this log text carries the requested id and the stack
                // trace, because no exception object is passed to the logger here.
                FWLog.DoLog(LogLevel.FATAL, "Erro ao recuperar os Permissiones do idTipoEquipamento" + id + ": " + e.Message + "\n" + e.StackTrace);
                return BadRequest("Exceção inesperada.");
            }
        }
    }
}
