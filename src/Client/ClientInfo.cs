#pragma warning disable CS1591
namespace Snitch.Client;

[Serializable]
public class ClientInfo
{
    /// <summary>
    /// Unsigned 64-bit identifier, so it can never be negative.
    /// </summary>
    public ulong Id { get; set; }
}
