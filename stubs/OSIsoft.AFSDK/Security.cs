// Stand-in for the PI AF SDK (OSIsoft.AF security): identities, mappings of Windows accounts to identities,
// and the rights each identity holds on an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Newtonsoft.Json;

namespace OSIsoft.AF
{
    [Flags]
    public enum AFSecurityRights
    {
        None = 0,
        ReadData = 1,
        WriteData = 2,
        Read = 4,
        Write = 8,
        Delete = 16,
        Execute = 32,
        Admin = 64,
        Subscribe = 128,
        All = ReadData | WriteData | Read | Write | Delete | Execute | Admin | Subscribe
    }

    public static class AFSecurityRightsExtension
    {
        public static bool CanRead(this AFSecurityRights rights) => (rights & AFSecurityRights.Read) != 0;
        public static bool CanWrite(this AFSecurityRights rights) => (rights & AFSecurityRights.Write) != 0;
        public static bool CanDelete(this AFSecurityRights rights) => (rights & AFSecurityRights.Delete) != 0;
        public static bool CanReadData(this AFSecurityRights rights) => (rights & AFSecurityRights.ReadData) != 0;
        public static bool CanWriteData(this AFSecurityRights rights) => (rights & AFSecurityRights.WriteData) != 0;
        public static bool HasAdmin(this AFSecurityRights rights) => (rights & AFSecurityRights.Admin) != 0;
    }

    public enum AFSecurityItem { Default = 0, Database, Element, ElementTemplate, EventFrame, EventFrameTemplate, Table }

    public enum AFSecurityOperation { SetExplicit, Append }

    public struct AFSecurityEntry
    {
        internal AFSecurityEntry(AFSecurityIdentity identity, AFSecurityRights rights)
        {
            Identity = identity;
            Rights = rights;
        }

        public AFSecurityIdentity Identity { get; }
        public AFSecurityRights Rights { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFSecurityIdentity : AFObject
    {
        internal AFSecurityIdentity(PISystem system, string name)
        {
            PISystem = system;
            Name = name;
        }

        public PISystem PISystem { get; }
        [JsonProperty] public string Description { get; set; }

        public AFNamedCollection<AFSecurityMapping> GetSecurityMappings()
        {
            var result = new AFNamedCollection<AFSecurityMapping>();
            lock (AFStore.Sync)
                result.Items.AddRange(PISystem.SecurityMappings.Items.Where(m => m.SecurityIdentity == this));
            return result;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFSecurityMapping : AFObject
    {
        internal AFSecurityMapping(string name, string account, AFSecurityIdentity identity)
        {
            Name = name;
            Account = account;
            SecurityIdentity = identity;
        }

        [JsonProperty] public string Description { get; set; }
        /// <summary>The mapped account, kept as its DOMAIN\login name.</summary>
        [JsonProperty] public string Account { get; }
        [JsonProperty] public string AccountDisplayName => Account;
        public AFSecurityIdentity SecurityIdentity { get; }
    }

    public class AFSecurityIdentities : AFNamedCollection<AFSecurityIdentity>
    {
        internal PISystem System;

        public AFSecurityIdentity Add(string name)
        {
            lock (AFStore.Sync)
            {
                if (this[name] != null) throw new InvalidOperationException($"Identity '{name}' already exists.");
                var identity = new AFSecurityIdentity(System, name);
                Items.Add(identity);
                return identity;
            }
        }
    }

    public class AFSecurityMappings : AFNamedCollection<AFSecurityMapping>
    {
        /// <summary>Maps the account, resolved as AF resolves it to its SID, to the identity: an account that is not
        /// a (POSIX, standing in for Windows) account of this machine throws IdentityNotMappedException, and a UPN
        /// is kept as the account's DOMAIN\login name.</summary>
        public AFSecurityMapping Add(string name, NTAccount account, AFSecurityIdentity identity, string machineName = null)
        {
            string resolved = account == null ? null : new WindowsIdentity(account.Value).Name;
            if (account != null && string.IsNullOrEmpty(resolved))
                throw new IdentityNotMappedException($"Cannot map account name: {account.Value}");
            return Load(name, account == null ? null : new NTAccount(resolved), identity);
        }

        /// <summary>Adds a mapping of the starting database without resolving its account (the accounts may not exist yet).</summary>
        internal AFSecurityMapping Load(string name, NTAccount account, AFSecurityIdentity identity)
        {
            if (account == null || identity == null) throw new ArgumentNullException(account == null ? nameof(account) : nameof(identity));
            lock (AFStore.Sync)
            {
                var mapping = new AFSecurityMapping(name ?? account.Value, account.Value, identity);
                Items.Add(mapping);
                return mapping;
            }
        }

        public bool Remove(AFSecurityMapping mapping) { lock (AFStore.Sync) return Items.Remove(mapping); }
    }

    /// <summary>The security of one object: the rights each identity is allowed and denied on it.</summary>
    public class AFSecurity
    {
        private readonly PISystem system;
        internal readonly List<(AFSecurityIdentity Identity, AFSecurityRights Allow, AFSecurityRights Deny)> Entries = new List<(AFSecurityIdentity, AFSecurityRights, AFSecurityRights)>();

        internal AFSecurity(PISystem system)
        {
            this.system = system;
        }

        /// <summary>The security of the objects below this one, for rights applied to children.</summary>
        internal Func<IEnumerable<AFSecurity>> Children { get; set; } = () => Enumerable.Empty<AFSecurity>();

        public IList<AFSecurityEntry> GetSecurityEntries()
        {
            lock (AFStore.Sync) return Entries.Select(e => new AFSecurityEntry(e.Identity, e.Allow & ~e.Deny)).ToList();
        }

        /// <summary>The rights of a Windows user: allowed minus denied over every identity mapped to it.</summary>
        public AFSecurityRights CheckSecurity(WindowsIdentity user)
        {
            if (user == null) return AFSecurityRights.None;
            var identities = GetUserIdentities(system, user);
            lock (AFStore.Sync)
            {
                var mine = Entries.Where(e => identities.Contains(e.Identity)).ToList();
                var allow = mine.Aggregate(AFSecurityRights.None, (r, e) => r | e.Allow);
                var deny = mine.Aggregate(AFSecurityRights.None, (r, e) => r | e.Deny);
                return allow & ~deny;
            }
        }

        private AFSecurityRights Current => CheckSecurity(WindowsIdentity.GetCurrent());
        public bool CanRead => Current.CanRead();
        public bool CanWrite => Current.CanWrite();
        public bool CanDelete => Current.CanDelete();
        public bool CanReadData => Current.CanReadData();
        public bool CanWriteData => Current.CanWriteData();
        public bool HasAdmin => Current.HasAdmin();
        public string OwnerName => Environment.UserName;

        /// <summary>Rights are computed on each call, so there is no cache to clear.</summary>
        public static void ClearSecurityRightsCache(PISystem system) { }

        /// <summary>Adds the rights to the identity's entry on each item (and on their children when asked).</summary>
        public static void AddIdentity(PISystem system, AFSecurityIdentity identity, IList<AFSecurity> items, AFSecurityRights allowRights, AFSecurityRights denyRights, AFSecurityOperation operation, bool applyToChildren)
        {
            if (identity == null) throw new ArgumentNullException(nameof(identity));
            lock (AFStore.Sync)
            {
                foreach (var item in items.Where(x => x != null))
                {
                    item.Grant(identity, allowRights, denyRights);
                    if (applyToChildren)
                        foreach (var child in item.Children()) child.Grant(identity, allowRights, denyRights);
                }
            }
        }

        internal void Grant(AFSecurityIdentity identity, AFSecurityRights allow, AFSecurityRights deny)
        {
            int i = Entries.FindIndex(e => e.Identity == identity);
            if (i < 0) Entries.Add((identity, allow, deny));
            else Entries[i] = (identity, Entries[i].Allow | allow, Entries[i].Deny | deny);
        }

        /// <summary>The identities whose mappings name the user's account (DOMAIN\login), compared without case.</summary>
        public static IList<AFSecurityIdentity> GetUserIdentities(PISystem system, WindowsIdentity user)
        {
            if (system == null || user == null) return new List<AFSecurityIdentity>();
            string name = user.Name;
            lock (AFStore.Sync)
                return system.SecurityMappings.Items
                    .Where(m => string.Equals(m.Account, name, StringComparison.OrdinalIgnoreCase))
                    .Select(m => m.SecurityIdentity).Distinct().ToList();
        }
    }
}

namespace OSIsoft.AF.Security
{
    /// <summary>Placeholder: the project imports this namespace but uses none of its types.</summary>
    public static class AFSecurityPlaceholder { }
}
