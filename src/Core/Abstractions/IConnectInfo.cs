namespace Snitch.Core.Abstractions
{
    /// <summary>
    /// How to reach a peer, each value Dilettante-encoded: its port, its interfaces
    /// (LocalInterfacePair[]), its public and Teredo addresses and the asking side's public address.
    /// </summary>
    public interface IConnectInfo
    {
        string PortString { get; }
        string LocalConnectString { get; }
        string ConnectString { get; }
        string TeredoString { get; }
        string MyConnectString { get; }
    }
}
