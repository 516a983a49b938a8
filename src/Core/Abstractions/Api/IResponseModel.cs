#pragma warning disable CS1591
namespace Snitch.Core.Abstractions.Api;

public class IResponseModel
{
    /// <summary>
    /// Nullable: a response may carry no error text.
    /// </summary>
    public string? error { get; set; }
}
