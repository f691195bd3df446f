/*
 * Contract for authorization checks on event frames and for getting Windows identities;
 * templateName is optional on the read and role checks, and GetPermissionEventFrames accepts
 * either a WindowsIdentity or a user name.
 */
using System.DirectoryServices;
using System.Security.Principal;

namespace Melrovio.DallaTra.Service.Service.Contracts.Regular
{
    public interface IAuthorizeService
    {
        bool GetReadPermissionEventFrames(string templateName = null);
        bool GetRolePermissionEventFrames(string role, string templateName = null);
        WindowsIdentity GetWindowsIdentity();

        WindowsIdentity GetAndValidateWindowsIdentity(string userName, string password);
        
        bool GetPermissionEventFrames(WindowsIdentity userWindows, string role, string templateName);

        bool GetPermissionEventFrames(string userName, string role, string templateName);
    }
}
