// The local account store (SAM) that the System.DirectoryServices and .AccountManagement
// stand-ins share: users and groups held in $SNITCH_HOST_DIR/accounts.json. A group lists the
// SIDs of its members; a new account's SID is the machine SID and the next free RID (from 1000).
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Stubs;

internal class AccountRecord
{
    public string Name { get; set; }
    public string Sid { get; set; }
    public string Description { get; set; } = "";

    // Users
    public string FullName { get; set; } = "";
    public bool Enabled { get; set; } = true;
    public bool LockedOut { get; set; }
    public DateTime? LastLogon { get; set; }
    public DateTime? AccountExpirationDate { get; set; }
    public string PasswordHash { get; set; }
    public bool PasswordExpired { get; set; }
    public bool PasswordNeverExpires { get; set; }
    public bool UserCannotChangePassword { get; set; }
    public bool PasswordNotRequired { get; set; }

    // Groups
    public List<string> Members { get; set; }
}

internal class AccountStore
{
    public string MachineSid { get; set; }
    public List<AccountRecord> Users { get; set; } = new List<AccountRecord>();
    public List<AccountRecord> Groups { get; set; } = new List<AccountRecord>();

    private static string FilePath => HostState.PathOf("accounts.json");

    public static AccountStore Load()
    {
        return File.Exists(FilePath) ? JsonConvert.DeserializeObject<AccountStore>(File.ReadAllText(FilePath)) : new AccountStore();
    }

    /// <summary>Reads the store, applies the change and writes it back.</summary>
    public static void Change(Action<AccountStore> change)
    {
        var store = Load();
        change(store);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(store, Formatting.Indented));
    }

    /// <summary>Account names are case-insensitive, as on Windows.</summary>
    public AccountRecord Find(string nameOrSid, bool users = true, bool groups = true)
    {
        var accounts = (users ? Users : new List<AccountRecord>()).Concat(groups ? Groups : new List<AccountRecord>());
        return accounts.FirstOrDefault(a => a.Sid == nameOrSid || string.Equals(a.Name, nameOrSid, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Finds the account by SID; it must still exist.</summary>
    public AccountRecord Get(string sid)
    {
        return Find(sid) ?? throw new InvalidOperationException("The account " + sid + " no longer exists.");
    }

    public string NextSid()
    {
        int rid = Users.Concat(Groups).Select(a => int.Parse(a.Sid.Substring(a.Sid.LastIndexOf('-') + 1)))
            .Where(r => r >= 1000).DefaultIfEmpty(999).Max() + 1;
        return MachineSid + "-" + rid;
    }

    /// <summary>Removes the account and its group memberships.</summary>
    public void Remove(string sid)
    {
        Users.RemoveAll(a => a.Sid == sid);
        Groups.RemoveAll(a => a.Sid == sid);
        Groups.ForEach(g => g.Members.Remove(sid));
    }

    public static string HashPassword(string password)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }
}
