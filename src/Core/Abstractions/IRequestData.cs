namespace Snitch.Core.Abstractions;

/// <summary>
/// Marker base for request payloads; adds no members.
/// </summary>
public abstract class IRequestData : IPacketData
{
}
