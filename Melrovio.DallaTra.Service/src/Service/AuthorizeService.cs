using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Log.core.log;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
  public class AuthorizeService : BaseService, Contracts.Regular.IAuthorizeService
  {
    /// <summary>
    /// Retorna as permissões do usuário para a operação: Read
    /// </summary>
    /// <param name="templateName"></param>
    /// <returns></returns>
    public bool GetReadPermissionEventFrames(string templateName = null)
    {
      // Passes the fixed role "Read"; a null identity makes the check return false, not throw.
      WindowsIdentity userLogado = GetWindowsIdentity();
      return GetPermissionEventFrames(userLogado, "Read", templateName);
    }

    /// <summary>
    /// Retorna as permissões do usuário para a operação
    /// </summary>
    /// <param name="templateName"></param>
    /// <returns></returns>
    public bool GetRolePermissionEventFrames(string role, string templateName = null)
    {
      // The role must match one of "Read", "Write", "Delete" or "WriteData" exactly and in that
      // case; any other value yields false.
      WindowsIdentity userLogado = GetWindowsIdentity();
      return GetPermissionEventFrames(userLogado, role, templateName);
    }

    /// <summary>
    /// Recupera a identidade do usuário logado no contexto atual da origem da requisição HTTP
    /// </summary>
    /// <returns></returns>
    public WindowsIdentity GetWindowsIdentity()
    {
      HttpContext httpContext = HttpContext.Current;
      // Without a request context the identity is the process account, so the check then reflects
      // the pool or service user, not a caller.
      if (httpContext == null)
        //Considerando que não exista um HttpContext aqui, essa chamada retornará o Identity do usuário do IIS ou Aplicação em Questão. Verifique a documentação.
        return WindowsIdentity.GetCurrent();

      //Recuperando SAMAccountName fornecido pelo HttpContext Atual, poderia ser uma WebAPI por exemplo.
      string usuario = (httpContext.User?.Identity?.IsAuthenticated ?? false) ? httpContext.User.Identity.Name : null;
      // Anonymous or unauthenticated requests give a null name and end here with null, which the
      // permission check treats as denied.
      if (!string.IsNullOrEmpty(usuario))
      {
        // Criando PrincipalContext
        using (PrincipalContext domain = new PrincipalContext(ContextType.Domain))
        // Recupera usuário do diretório ativo pelo SAMAccountName
        using (UserPrincipal user = UserPrincipal.FindByIdentity(domain, usuario))
        {
          //Converte o usuário UserPrincipal para WindowsIdentity
          return user != null ? new WindowsIdentity(user.UserPrincipalName) : null;
        }
      }
      else
        return null;
    }

    /// <summary>
    /// Recupera a identidade do usuário logado no contexto atual da origem da requisição HTTP e valida a autenticação do login e senha do usuário
    /// </summary>
    /// <returns></returns>
    public WindowsIdentity GetAndValidateWindowsIdentity(string userName, string password)
    {
      // Tries the name as a SAM account name first, then as a user principal name, so either login
      // form is accepted.
      using (var current = UserPrincipal.Current)
      using (var user = UserPrincipal.FindByIdentity(current.Context, IdentityType.SamAccountName, userName) ??
                        UserPrincipal.FindByIdentity(current.Context, IdentityType.UserPrincipalName, userName))
      {
        // Credentials are validated against the context of the process user, not the found user; a
        // null lookup reaches UserPrincipalName and throws.
        if (current.Context.ValidateCredentials(userName, password))
          return new WindowsIdentity(user.UserPrincipalName);
        else
          return null;
      }
    }


    /// <summary>
    /// Retorna as permissões do usuário para a operação
    /// </summary>
    /// <param name="userWindows"></param>
    /// <param name="role"></param>
    /// <param name="templateName"></param>
    /// <returns></returns>
    public bool GetPermissionEventFrames(WindowsIdentity userWindows, string role, string templateName)
    {
      bool allowed = false;
      // No identity means no permission; nothing is logged in this case.
      if (userWindows == null)
        return allowed;
      AFDatabase db = GetDatabaseAF();

      string templateCategory = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");

      // Rights come from the first element template whose category string contains the configured
      // category, by substring; with no match FirstOrDefault is null and this line throws.
      var securityRights = db.ElementTemplates.Where(x => x.CategoriesString.Contains(templateCategory)).FirstOrDefault().Security.CheckSecurity(userWindows);
      
      // Comparison is ordinal and case-sensitive; an unknown role leaves allowed false but is
      // still logged.
      if (role.Equals("Read"))
        allowed = securityRights.CanRead();
      else if (role.Equals("Write"))
        allowed = securityRights.CanWrite();
      else if (role.Equals("Delete"))
        allowed = securityRights.CanDelete();
      else if (role.Equals("WriteData"))
        allowed = securityRights.CanWriteData();

      // This builder is filled but the log call below formats its own message.
      var sbLog = new StringBuilder();
      sbLog.Append("User:" + userWindows.Name + " ");
      sbLog.Append("Template:" + templateName + " ");
      sbLog.Append("Operation:" + role + " ");
      sbLog.Append($"Allowed:{allowed}");
      FWLog.DoLog(LogLevel.INFO, $"User:{userWindows.Name} Template:{templateName} Operation:{role} allowed:{allowed}");

      return allowed;
    }


    /// <summary>
    /// Retorna as permissões do usuário para a operação
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="role"></param>
    /// <param name="templateName"></param>
    /// <returns></returns>
    public bool GetPermissionEventFrames(string userName, string role, string templateName)
    {
      // Unlike the identity overload, this one has no null guard: the name is turned into an
      // identity directly.
      bool allowed = false;
      AFDatabase db = GetDatabaseAF();
      string templateCategory = AFConfig.Config.GetAppSetting("CategoryTemplateAvailable");

      // Builds the identity from a user principal name; the account must exist for this
      // constructor to succeed.
      WindowsIdentity userWindows = new WindowsIdentity(userName);
      var securityRights = db.ElementTemplates.Where(x => x.CategoriesString.Contains(templateCategory)).FirstOrDefault().Security.CheckSecurity(userWindows);

      if (role.Equals("Read"))
        allowed = securityRights.CanRead();
      else if (role.Equals("Write"))
        allowed = securityRights.CanWrite();
      else if (role.Equals("Delete"))
        allowed = securityRights.CanDelete();
      else if (role.Equals("WriteData"))
        allowed = securityRights.CanWriteData();

      var sbLog = new StringBuilder();
      sbLog.Append("User:" + userWindows.Name + " ");
      sbLog.Append("Template:" + templateName + " ");
      sbLog.Append("Operation:" + role + " ");
      sbLog.Append($"Allowed:{allowed}");
      FWLog.DoLog(LogLevel.INFO, $"User:{userWindows.Name} Template:{templateName} Operation:{role} allowed:{allowed}");

      return allowed;
    }
  }
}
