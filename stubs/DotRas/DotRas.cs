// Stand-in for DotRas (not served; the RAS phone book is a Windows host service).
// The phone book is the JSON file $SNITCH_HOST_DIR/rasphone.json, a list of entries.
using Newtonsoft.Json;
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

    public class RasEntry
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public RasVpnStrategy VpnStrategy { get; set; }
    }

    public class RasPhoneBook : IDisposable
    {
        public string Path { get; private set; }

        public List<RasEntry> Entries { get; private set; } = new List<RasEntry>();

        public void Open()
        {
            Path = HostState.PathOf("rasphone.json");
            if (File.Exists(Path))
            {
                Entries = JsonConvert.DeserializeObject<List<RasEntry>>(File.ReadAllText(Path));
            }
        }

        public void Dispose()
        {
        }
    }
}
