// Stands in for System.DirectoryServices.AccountManagement.PrincipalContext and ContextType: the
// "domain" is the slapd of stubs/directory, found through the appSettings LdapServer (host:port) and
// LdapBaseDn; the domain name (for DOMAIN\login and UPNs login@domain) is the context's name or the
// DomainName appSetting. Searches bind anonymously; ValidateCredentials is a bind as the user's DN.
using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Domain = 1 }

    public class PrincipalContext : IDisposable
    {
        internal readonly string Domain, Server, BaseDn;

        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        public PrincipalContext(ContextType contextType, string name)
        {
            Domain = string.IsNullOrEmpty(name) ? Setting("DomainName") : name;
            Server = Setting("LdapServer");
            BaseDn = Setting("LdapBaseDn");
        }

        static string Setting(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value))
                throw new ConfigurationErrorsException($"appSetting '{key}' is missing: the Active Directory stand-in needs LdapServer (host:port), LdapBaseDn and DomainName.");
            return value;
        }

        /// <summary>True when the password binds as the user, named login, DOMAIN\login or login@domain.</summary>
        public bool ValidateCredentials(string userName, string password)
        {
            if (string.IsNullOrEmpty(password))
                return false; // an empty password would be an anonymous bind, which slapd accepts
            SearchResult found = Find(Login(userName, '\\')) ?? Find(Login(userName, '@'));
            if (found == null)
                return false;
            string dn = Principal.Read(found, "entryDN");
            var entry = Keep(new DirectoryEntry(found.Path, dn, password, AuthenticationTypes.None));
            try { entry.RefreshCache(); return true; }
            catch (Exception e) when (e.Message == "Invalid Credentials") { return false; }
        }

        static readonly Queue<KeyValuePair<DateTime, object>> kept = new Queue<KeyValuePair<DateTime, object>>();

        /// <summary>
        /// Mono's LDAP client (Novell.Directory.Ldap) closes a connection's stream before it aborts the
        /// connection's reader thread, a race that can end the whole process; so no entry or searcher is
        /// disposed here, and each is kept from its finalizer for a minute, while slapd closes the idle
        /// connection (idletimeout, start-slapd.sh) and its reader thread stops by itself.
        /// </summary>
        internal static T Keep<T>(T connection)
        {
            lock (kept)
            {
                while (kept.Count > 0 && DateTime.UtcNow - kept.Peek().Key > TimeSpan.FromMinutes(1)) kept.Dequeue();
                kept.Enqueue(new KeyValuePair<DateTime, object>(DateTime.UtcNow, connection));
            }
            return connection;
        }

        public void Dispose() { }

        /// <summary>The login out of "DOMAIN\login" (separator '\\') or "login@domain" (separator '@'),
        /// null when the domain is another; a bare login is taken as it is for '\\'.</summary>
        internal string Login(string value, char separator)
        {
            if (string.IsNullOrEmpty(value)) return null;
            int at = value.IndexOf(separator);
            if (at < 0) return separator == '\\' ? value : null;
            string domain = separator == '\\' ? value.Substring(0, at) : value.Substring(at + 1);
            string login = separator == '\\' ? value.Substring(at + 1) : value.Substring(0, at);
            return string.Equals(domain, Domain, StringComparison.OrdinalIgnoreCase) && login.Length > 0 ? login : null;
        }

        internal static string Filter(string attribute, string value) => $"({attribute}={value})";

        /// <summary>Escapes an LDAP filter value; '*' stays a wildcard when keepStar ("**" is one, as
        /// slapd refuses "**").</summary>
        internal static string Escape(string value, bool keepStar = false)
        {
            var sb = new StringBuilder();
            foreach (char c in value)
                if (c == '*' && keepStar)
                    sb.Append(sb.Length > 0 && sb[sb.Length - 1] == '*' ? "" : "*");
                else
                    sb.Append(c == '\\' || c == '(' || c == ')' || c == '\0' || c == '*' ? "\\" + ((int)c).ToString("x2") : c.ToString());
            return sb.ToString();
        }

        /// <summary>The user whose uid is login exactly; null when login is null or nobody has it.</summary>
        internal SearchResult Find(string login)
            => login == null ? null : FindAll(Filter("uid", Escape(login))).Find(r => true);

        internal List<SearchResult> FindAll(string filter)
        {
            var root = Keep(new DirectoryEntry($"LDAP://{Server}/{BaseDn}"));
            var searcher = Keep(new DirectorySearcher(root, "(&(objectClass=inetOrgPerson)" + filter + ")",
                new[] { "entryDN", "entryUUID", "uid", "cn", "displayName", "description", "sn", "mail" }, SearchScope.Subtree));
            using (SearchResultCollection results = searcher.FindAll())
            {
                var list = new List<SearchResult>();
                foreach (SearchResult r in results) list.Add(r);
                return list;
            }
        }
    }
}
