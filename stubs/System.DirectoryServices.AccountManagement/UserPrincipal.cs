// Stands in for System.DirectoryServices.AccountManagement.UserPrincipal: an inetOrgPerson of the
// slapd of stubs/directory (sn = Surname, mail = EmailAddress; every user is enabled).
namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        public string Surname { get; private set; }
        public string EmailAddress { get; set; }
        public bool? Enabled { get; set; }

        /// <summary>The process user; only its Context (the domain of the DomainName appSetting) is filled.</summary>
        public static UserPrincipal Current => new UserPrincipal(new PrincipalContext(ContextType.Domain));

        /// <summary>By login, DOMAIN\login, or UPN login@domain.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
            => FindByIdentity(context, IdentityType.SamAccountName, identityValue)
            ?? FindByIdentity(context, IdentityType.UserPrincipalName, identityValue);

        /// <summary>SamAccountName: login or DOMAIN\login; UserPrincipalName: login@domain. Null when not found.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            SearchResult found = context.Find(context.Login(identityValue, identityType == IdentityType.SamAccountName ? '\\' : '@'));
            if (found == null)
                return null;
            var user = new UserPrincipal(context);
            user.Load(found);
            return user;
        }

        internal override void Load(SearchResult r)
        {
            base.Load(r);
            Surname = Read(r, "sn");
            EmailAddress = Read(r, "mail");
            Enabled = true;
        }

        internal override string QueryFilter()
            => base.QueryFilter() + (EmailAddress == null ? "" : PrincipalContext.Filter("mail", PrincipalContext.Escape(EmailAddress, true)));
    }
}
