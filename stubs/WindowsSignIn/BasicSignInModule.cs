// Stands in for IIS Windows authentication: takes HTTP Basic credentials ("DOMAIN\login" or
// "login" as user name), checks them against the directory through the AccountManagement
// stand-in, and signs the request in as "DOMAIN\login" (DOMAIN from the DomainName appSetting).
// Absent or wrong credentials leave the request anonymous; no challenge is sent.
using System;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace WindowsSignIn
{
    public class BasicSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) => SignIn(((HttpApplication)sender).Context);
        }

        public void Dispose() { }

        static void SignIn(HttpContext http)
        {
            string header = http.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return; }
            int colon = pair.IndexOf(':');
            if (colon < 0)
                return;
            string userName = pair.Substring(0, colon), password = pair.Substring(colon + 1);

            using (var context = new PrincipalContext(ContextType.Domain))
            using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
            {
                if (user != null && context.ValidateCredentials(userName, password))
                    http.User = new GenericPrincipal(new GenericIdentity(ConfigurationManager.AppSettings["DomainName"] + "\\" + user.SamAccountName, "Basic"), new string[0]);
            }
        }
    }
}
