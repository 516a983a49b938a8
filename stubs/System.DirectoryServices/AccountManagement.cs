// Stand-in for System.DirectoryServices.AccountManagement (Windows only): principals of the local
// machine store, read from and written to the account store in $SNITCH_HOST_DIR/accounts.json.
// There is no domain controller on this host, so a Domain context cannot be made.
using System.DirectoryServices;
using Stubs;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1
    }

    public enum GroupScope
    {
        Local = 0
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    public class NoMatchingPrincipalException : Exception
    {
        public NoMatchingPrincipalException(string message) : base(message)
        {
        }
    }

    /// <summary>Stands in for System.Security.Principal.SecurityIdentifier, which is Windows only.</summary>
    public class SecurityIdentifier
    {
        public SecurityIdentifier(string sddlForm)
        {
            Value = sddlForm;
        }

        public string Value { get; }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            if (contextType != ContextType.Machine)
            {
                throw new PrincipalServerDownException("The server could not be contacted.");
            }
            Name = name;
        }

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
            : this(contextType, name, userName, password)
        {
        }

        public string Name { get; }

        public bool ValidateCredentials(string userName, string password)
        {
            var user = AccountStore.Load().Find(userName, groups: false);
            return user != null && user.Enabled && user.PasswordHash == AccountStore.HashPassword(password ?? "");
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; }

        public string Name { get; set; }

        public string SamAccountName { get; set; }

        public string Description { get; set; }

        public SecurityIdentifier Sid { get; private set; }

        internal static Principal Of(PrincipalContext context, AccountRecord record, bool isUser)
        {
            Principal principal = isUser ? new UserPrincipal(context) : new GroupPrincipal(context);
            principal.Sid = new SecurityIdentifier(record.Sid);
            principal.Name = record.Name;
            principal.SamAccountName = record.Name;
            principal.Description = record.Description;
            principal.Load(record);
            return principal;
        }

        private protected abstract void Load(AccountRecord record);

        private protected abstract void Store(AccountRecord record);

        public void Save()
        {
            AccountStore.Change(store =>
            {
                var record = store.Get(Sid.Value);
                record.Description = Description ?? "";
                Store(record);
            });
        }

        public void Delete()
        {
            AccountStore.Change(store => store.Remove(store.Get(Sid.Value).Sid));
        }

        public object GetUnderlyingObject()
        {
            return new DirectoryEntry("WinNT://" + Context.Name + "/" + Name);
        }

        public PrincipalSearchResult<Principal> GetGroups(PrincipalContext contextToQuery)
        {
            var groups = AccountStore.Load().Groups.Where(g => g.Members.Contains(Sid.Value));
            return new PrincipalSearchResult<Principal>(groups.Select(g => Of(contextToQuery, g, false)).ToList());
        }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context)
        {
        }

        public bool? Enabled { get; set; }
        public DateTime? LastLogon { get; private set; }
        public DateTime? AccountExpirationDate { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public bool UserCannotChangePassword { get; set; }
        public bool PasswordNotRequired { get; set; }
        public List<string> PermittedWorkstations { get; } = new List<string>();
        private bool _lockedOut;

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var record = AccountStore.Load().Find(identityValue, groups: false);
            return record == null ? null : (UserPrincipal)Of(context, record, true);
        }

        private protected override void Load(AccountRecord record)
        {
            Enabled = record.Enabled;
            LastLogon = record.LastLogon;
            AccountExpirationDate = record.AccountExpirationDate;
            PasswordNeverExpires = record.PasswordNeverExpires;
            UserCannotChangePassword = record.UserCannotChangePassword;
            PasswordNotRequired = record.PasswordNotRequired;
            _lockedOut = record.LockedOut;
        }

        private protected override void Store(AccountRecord record)
        {
            record.Enabled = Enabled ?? record.Enabled;
            record.AccountExpirationDate = AccountExpirationDate;
            record.PasswordNeverExpires = PasswordNeverExpires;
            record.UserCannotChangePassword = UserCannotChangePassword;
            record.PasswordNotRequired = PasswordNotRequired;
            record.LockedOut = _lockedOut;
        }

        public bool IsAccountLockedOut() => _lockedOut;

        public void UnlockAccount()
        {
            _lockedOut = false;
            AccountStore.Change(store => store.Get(Sid.Value).LockedOut = false);
        }

        public void SetPassword(string newPassword)
        {
            AccountStore.Change(store => store.Get(Sid.Value).PasswordHash = AccountStore.HashPassword(newPassword));
        }

        public void ExpirePasswordNow()
        {
            AccountStore.Change(store => store.Get(Sid.Value).PasswordExpired = true);
        }

        /// <summary>The local store has no nested or implied groups, so these are the groups the user is in.</summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups() => GetGroups(Context);
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context)
        {
        }

        public GroupScope? GroupScope => global::System.DirectoryServices.AccountManagement.GroupScope.Local;

        public bool? IsSecurityGroup => true;

        public PrincipalCollection Members { get; } = new PrincipalCollection();

        private protected override void Load(AccountRecord record)
        {
            Members.Sids.AddRange(record.Members);
        }

        private protected override void Store(AccountRecord record)
        {
            record.Members = Members.Sids.ToList();
        }
    }

    /// <summary>A group's members, held by SID until the group is saved.</summary>
    public class PrincipalCollection
    {
        internal readonly List<string> Sids = new List<string>();

        public void Add(UserPrincipal principal)
        {
            if (!Contains(principal))
            {
                Sids.Add(principal.Sid.Value);
            }
        }

        public bool Remove(Principal principal) => Sids.Remove(principal.Sid.Value);

        public bool Contains(Principal principal) => Sids.Contains(principal.Sid.Value);
    }

    /// <summary>Finds the first user or group (as the filter's type) whose set name fields match.</summary>
    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal _filter;

        public PrincipalSearcher(Principal queryFilter)
        {
            _filter = queryFilter;
        }

        public Principal FindOne()
        {
            bool isUser = _filter is UserPrincipal;
            var store = AccountStore.Load();
            var record = (isUser ? store.Users : store.Groups).FirstOrDefault(a =>
                (_filter.SamAccountName == null || string.Equals(a.Name, _filter.SamAccountName, StringComparison.OrdinalIgnoreCase)) &&
                (_filter.Name == null || string.Equals(a.Name, _filter.Name, StringComparison.OrdinalIgnoreCase)));
            return record == null ? null : Principal.Of(_filter.Context, record, isUser);
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _items;

        internal PrincipalSearchResult(List<T> items)
        {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
