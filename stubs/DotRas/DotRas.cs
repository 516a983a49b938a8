// Stand-in for DotRas (not served; the RAS phone book is a Windows host service).
// The phone book is the JSON file $SNITCH_HOST_DIR/rasphone.json, a list of entries. Adding an
// entry, Update, UpdateCredentials and a dial write it back; fields other tools put in an entry
// (the powershell stand-in's Routes) are kept.
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Stubs;

namespace DotRas
{
    public enum RasVpnStrategy
    {
        Default = 0,
        PptpOnly = 1,
        PptpFirst = 2,
        L2tpOnly = 3,
        L2tpFirst = 4,
        SstpOnly = 5,
        SstpFirst = 6,
        IkeV2Only = 7,
        IkeV2First = 8
    }

    public enum RasEncryptionType
    {
        None,
        Require,
        RequireMax,
        Optional
    }

    public enum RasPreSharedKey
    {
        Client,
        Server
    }

    public enum RasDeviceType
    {
        Modem,
        Vpn
    }

    public enum RasUpdateCredential
    {
        None,
        User,
        AllUsers
    }

    public class RasDevice
    {
        public string Name { get; set; }
        public RasDeviceType DeviceType { get; set; }

        public static RasDevice Create(string name, RasDeviceType deviceType)
        {
            return new RasDevice { Name = name, DeviceType = deviceType };
        }
    }

    public class RasEntryOptions
    {
        public bool RequirePap { get; set; }
        public bool RequireChap { get; set; }
        public bool RequireMSChap { get; set; }
        public bool RequireMSChap2 { get; set; }
        public bool RequireWin95MSChap { get; set; }
        public bool CacheCredentials { get; set; }
        public bool UsePreSharedKey { get; set; }
        public bool UseLogOnCredentials { get; set; }
        public bool RemoteDefaultGateway { get; set; }
    }

    public class RasNetworkProtocols
    {
        public bool IPv6 { get; set; }
    }

    public class RasEntry
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public RasVpnStrategy VpnStrategy { get; set; }
        public RasEncryptionType EncryptionType { get; set; }
        public RasDevice Device { get; set; }
        public RasEntryOptions Options { get; set; } = new RasEntryOptions();
        public RasNetworkProtocols NetworkProtocols { get; set; } = new RasNetworkProtocols();

        [JsonProperty] private string UserName;
        [JsonProperty] private string Password;
        [JsonProperty] private bool CredentialsForAllUsers;
        [JsonProperty] private string PreSharedKey;
        [JsonProperty] internal bool Connected;
        [JsonExtensionData] private IDictionary<string, JToken> _other = new Dictionary<string, JToken>();

        internal RasPhoneBook Owner;

        public static RasEntry CreateVpnEntry(string name, string phoneNumber, RasVpnStrategy vpnStrategy, RasDevice device, bool useDefaults)
        {
            return new RasEntry { Name = name, PhoneNumber = phoneNumber, VpnStrategy = vpnStrategy, Device = device };
        }

        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            PreSharedKey = value;
            return Update();
        }

        public bool UpdateCredentials(NetworkCredential credential, bool storeCredentialsForAllUsers)
        {
            UserName = credential.UserName;
            Password = credential.Password;
            CredentialsForAllUsers = storeCredentialsForAllUsers;
            return Update();
        }

        /// <summary>Writes the entry to its phone book; it must have been added to one.</summary>
        public bool Update()
        {
            if (Owner == null)
            {
                throw new InvalidOperationException($"The entry {Name} is not in a phone book");
            }
            Owner.Save();
            return true;
        }
    }

    public class RasEntryCollection : Collection<RasEntry>
    {
        private readonly RasPhoneBook _owner;

        internal RasEntryCollection(RasPhoneBook owner, List<RasEntry> entries) : base(entries)
        {
            _owner = owner;
            foreach (var entry in entries)
            {
                entry.Owner = owner;
            }
        }

        protected override void InsertItem(int index, RasEntry item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
            _owner.Save();
        }
    }

    public class RasPhoneBook : IDisposable
    {
        public string Path { get; private set; }

        public RasEntryCollection Entries { get; private set; }

        public RasPhoneBook()
        {
            Entries = new RasEntryCollection(this, new List<RasEntry>());
        }

        public void Open()
        {
            Path = HostState.PathOf("rasphone.json");
            Entries = new RasEntryCollection(this, Read(Path));
        }

        internal static List<RasEntry> Read(string path)
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<List<RasEntry>>(File.ReadAllText(path)) ?? new List<RasEntry>()
                : new List<RasEntry>();
        }

        internal void Save()
        {
            if (Path == null)
            {
                throw new InvalidOperationException("The phone book is not open");
            }
            File.WriteAllText(Path, JsonConvert.SerializeObject(Entries, Formatting.Indented, new StringEnumConverter()));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Dials a phone-book entry: the entry is marked connected in its phone book.</summary>
    public class RasDialer : IDisposable
    {
        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        public bool AllowUseStoredCredentials { get; set; }
        public RasUpdateCredential AutoUpdateCredentials { get; set; }

        public void Dial()
        {
            var entries = RasPhoneBook.Read(PhoneBookPath);
            var entry = entries.FirstOrDefault(e => e.Name == EntryName)
                        ?? throw new InvalidOperationException($"The phone book has no entry {EntryName}");
            entry.Connected = true;
            File.WriteAllText(PhoneBookPath, JsonConvert.SerializeObject(entries, Formatting.Indented, new StringEnumConverter()));
        }

        public void Dispose()
        {
        }
    }
}
