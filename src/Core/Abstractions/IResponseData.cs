namespace Snitch.Core.Abstractions;

/// <summary>
/// Every response carries an outcome flag and error text alongside its payload.
/// </summary>
public abstract class IResponseData : IPacketData
{
    public bool Ok { get; set; }
    public string ErrorString { get; set; }
}
