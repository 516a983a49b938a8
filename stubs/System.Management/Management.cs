// Stand-in for WMI (System.Management throws PlatformNotSupportedException on Linux).
// Answers "SELECT ... FROM Class" with the instances held in $SNITCH_HOST_DIR/wmi/<Class>.json,
// a JSON array of objects; an instance's related objects of class X stand under its key "X".
using System.Collections;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public ManagementObjectCollection Get()
        {
            var className = Regex.Match(_query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var file = HostState.PathOf("wmi", className + ".json");
            var items = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            return new ManagementObjectCollection(items);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(JArray items)
        {
            _items = items.Select(x => new ManagementObject((JObject)x)).ToList();
        }

        public int Count => _items.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        protected readonly JObject Data;

        internal ManagementBaseObject(JObject data)
        {
            Data = data;
        }

        public object this[string propertyName] => ToValue(Data[propertyName]);

        public object GetPropertyValue(string propertyName) => this[propertyName];

        private static object ToValue(JToken token)
        {
            if (token is JArray array)
            {
                return array.Select(x => x.ToString()).ToArray();
            }
            return (token as JValue)?.Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(JObject data) : base(data)
        {
        }

        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            return new ManagementObjectCollection(Data[relatedClass] as JArray ?? new JArray());
        }
    }
}
