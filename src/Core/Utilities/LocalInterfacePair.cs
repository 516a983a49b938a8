namespace Snitch.Core.Utilities
{
    /// <summary>
    /// One network interface: its IPv4 gateway (empty when it has none) and its IPv4 addresses.
    /// </summary>
    [Serializable]
    public class LocalInterfacePair
    {
        public string Gateway { get; set; }
        public List<string> Adrress { get; set; } = new List<string>();
    }
}
