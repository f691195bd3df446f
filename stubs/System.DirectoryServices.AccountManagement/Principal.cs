// Stands in for System.DirectoryServices.AccountManagement.Principal, IdentityType, PrincipalSearcher
// and PrincipalSearchResult: a directory entry of the slapd of stubs/directory (uid = SamAccountName,
// cn = Name, entryUUID = Guid, UPN = uid@domain in lower case), and query-by-example over it.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    public enum IdentityType { SamAccountName = 0, UserPrincipalName = 2 }

    public abstract class Principal : IDisposable
    {
        string path;
        DirectoryEntry entry;

        protected Principal(PrincipalContext context) { Context = context; }

        public PrincipalContext Context { get; }
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; private set; }
        public string SamAccountName { get; set; }
        public string UserPrincipalName { get; private set; }
        public Guid? Guid { get; private set; }

        /// <summary>Mono's DirectoryEntry of the found entry (null for a principal not read from the directory), its
        /// properties read and its connection closed (see PrincipalContext.Detach).</summary>
        public object GetUnderlyingObject()
        {
            if (entry == null && path != null)
            {
                entry = new DirectoryEntry(path);
                entry.RefreshCache();
                PrincipalContext.Detach(entry);
                entry.Close();
            }
            return entry;
        }

        public void Dispose() => entry?.Dispose();

        internal virtual void Load(SearchResult r)
        {
            path = r.Path;
            Name = Read(r, "cn");
            DisplayName = Read(r, "displayName");
            Description = Read(r, "description");
            SamAccountName = Read(r, "uid");
            UserPrincipalName = SamAccountName + "@" + Context.Domain.ToLowerInvariant();
            Guid = new Guid(Read(r, "entryUUID"));
        }

        internal static string Read(SearchResult r, string attribute)
        {
            ResultPropertyValueCollection values = r.Properties[attribute]; // null when absent, on Mono
            return values != null && values.Count > 0 ? values[0].ToString() : null;
        }

        internal virtual string QueryFilter()
            => (DisplayName == null ? "" : PrincipalContext.Filter("displayName", PrincipalContext.Escape(DisplayName, true)))
             + (SamAccountName == null ? "" : PrincipalContext.Filter("uid", PrincipalContext.Escape(SamAccountName, true)));
    }

    public class PrincipalSearcher : IDisposable
    {
        readonly Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter) { this.queryFilter = queryFilter; }

        /// <summary>Every user matching the example's set properties ('*' is a wildcard).</summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            var found = new List<Principal>();
            if ((queryFilter as UserPrincipal)?.Enabled != false) // directory users are all enabled
                foreach (SearchResult r in queryFilter.Context.FindAll(queryFilter.QueryFilter()))
                {
                    var user = new UserPrincipal(queryFilter.Context);
                    user.Load(r);
                    found.Add(user);
                }
            return new PrincipalSearchResult<Principal>(found);
        }

        public void Dispose() { }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        readonly List<T> items;

        internal PrincipalSearchResult(List<T> items) { this.items = items; }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public void Dispose() { }
    }
}
