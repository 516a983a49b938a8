// Stand-in for System.DirectoryServices on the WinNT provider (Windows only): "WinNT://<machine>"
// is the computer, its children are the users and groups of the account store in
// $SNITCH_HOST_DIR/accounts.json. Property changes and a new user are written on CommitChanges;
// SetPassword on an existing user, a group's Add and Rename are written at once.
using System.Runtime.InteropServices;
using Stubs;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private readonly Dictionary<string, object> _changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string _schemaClassName;
        private string _sid;
        private string _newPassword;

        public DirectoryEntry()
        {
        }

        public DirectoryEntry(string path)
        {
            Path = path;
            var name = Name;
            if (path.IndexOf('/', "WinNT://".Length) > 0)
            {
                var store = AccountStore.Load();
                var record = store.Find(name) ?? throw new COMException("The user name could not be found.");
                _sid = record.Sid;
                _schemaClassName = store.Users.Contains(record) ? "user" : "group";
            }
        }

        private DirectoryEntry(string parentPath, string name, string schemaClassName, string sid)
        {
            Path = parentPath + "/" + name;
            _schemaClassName = schemaClassName;
            _sid = sid;
        }

        public string Path { get; private set; }

        public string Name => Path.Substring(Path.LastIndexOf('/') + 1);

        public DirectoryEntries Children => new DirectoryEntries(this);

        public PropertyCollection Properties => new PropertyCollection(this);

        internal DirectoryEntry Child(AccountRecord record, bool isUser)
        {
            return new DirectoryEntry(Path, record.Name, isUser ? "user" : "group", record.Sid);
        }

        internal DirectoryEntry NewChild(string name, string schemaClassName)
        {
            return new DirectoryEntry(Path, name, schemaClassName, null);
        }

        internal object GetProperty(string name)
        {
            if (_changes.TryGetValue(name, out var changed))
            {
                return changed;
            }
            if (_sid == null)
            {
                return null;
            }
            var record = AccountStore.Load().Get(_sid);
            switch (_schemaClassName + "." + name.ToLowerInvariant())
            {
                case "user.userflags": return 0x201 | (record.Enabled ? 0 : 0x2);
                case "user.fullname": return record.FullName;
                case "user.description": return record.Description;
                case "user.passwordexpired": return record.PasswordExpired ? 1 : 0;
                case "group.grouptype": return 4;
                case "group.description": return record.Description;
                default: return null;
            }
        }

        internal void SetProperty(string name, object value)
        {
            _changes[name] = value;
        }

        public object Invoke(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "SetPassword":
                    _newPassword = (string)args[0];
                    if (_sid != null)
                    {
                        AccountStore.Change(store => store.Get(_sid).PasswordHash = AccountStore.HashPassword(_newPassword));
                    }
                    return null;
                case "Put":
                    SetProperty((string)args[0], args[1]);
                    return null;
                case "Add":
                    var memberPath = (string)args[0];
                    AccountStore.Change(store =>
                    {
                        var member = store.Find(memberPath.Substring(memberPath.LastIndexOf('/') + 1))
                            ?? throw new COMException("The member could not be found.");
                        var members = store.Get(_sid).Members;
                        if (!members.Contains(member.Sid))
                        {
                            members.Add(member.Sid);
                        }
                    });
                    return null;
                default:
                    throw new NotSupportedException("The account store stand-in has no method " + methodName);
            }
        }

        public void CommitChanges()
        {
            AccountStore.Change(store =>
            {
                var record = _sid == null ? null : store.Get(_sid);
                if (record == null)
                {
                    if (store.Find(Name) != null)
                    {
                        throw new COMException("The account already exists.");
                    }
                    record = new AccountRecord { Name = Name, Sid = store.NextSid(), PasswordHash = AccountStore.HashPassword(_newPassword ?? "") };
                    store.Users.Add(record);
                    _sid = record.Sid;
                }
                foreach (var change in _changes)
                {
                    switch (change.Key.ToLowerInvariant())
                    {
                        case "fullname": record.FullName = change.Value.ToString(); break;
                        case "description": record.Description = change.Value.ToString(); break;
                        case "passwordexpired": record.PasswordExpired = Convert.ToInt32(change.Value) != 0; break;
                    }
                }
            });
            _changes.Clear();
        }

        public void Rename(string newName)
        {
            AccountStore.Change(store =>
            {
                if (store.Find(newName) != null)
                {
                    throw new COMException("The account already exists.");
                }
                store.Get(_sid).Name = newName;
            });
            Path = Path.Substring(0, Path.LastIndexOf('/') + 1) + newName;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The users and groups of the computer entry.</summary>
    public class DirectoryEntries : IEnumerable<DirectoryEntry>
    {
        private readonly DirectoryEntry _parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            _parent = parent;
        }

        /// <summary>The new entry is written to the store by its CommitChanges.</summary>
        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return _parent.NewChild(name, schemaClassName);
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            var store = AccountStore.Load();
            bool isUser = schemaClassName == "user";
            var record = store.Find(name, users: isUser, groups: !isUser) ?? throw new COMException("The " + schemaClassName + " name could not be found.");
            return _parent.Child(record, isUser);
        }

        public IEnumerator<DirectoryEntry> GetEnumerator()
        {
            var store = AccountStore.Load();
            var users = store.Users.Select(u => _parent.Child(u, true));
            return users.Concat(store.Groups.Select(g => _parent.Child(g, false))).ToList().GetEnumerator();
        }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PropertyCollection
    {
        private readonly DirectoryEntry _entry;

        internal PropertyCollection(DirectoryEntry entry)
        {
            _entry = entry;
        }

        public PropertyValueCollection this[string propertyName] => new PropertyValueCollection(_entry, propertyName);
    }

    public class PropertyValueCollection
    {
        private readonly DirectoryEntry _entry;
        private readonly string _name;

        internal PropertyValueCollection(DirectoryEntry entry, string name)
        {
            _entry = entry;
            _name = name;
        }

        public object Value
        {
            get => _entry.GetProperty(_name);
            set => _entry.SetProperty(_name, value);
        }

        public int Count => Value == null ? 0 : 1;
    }

    /// <summary>Named by SAN.ConvertToSAN; nothing here searches a directory, so none is made.</summary>
    public class SearchResult
    {
        internal SearchResult()
        {
        }

        public Dictionary<string, List<object>> Properties { get; } = new Dictionary<string, List<object>>();
    }
}
