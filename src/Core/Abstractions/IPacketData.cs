namespace Snitch.Core.Abstractions;

/// <summary>
/// Common root so requests and responses can be handled as one packet type.
/// </summary>
public abstract class IPacketData
{
}
