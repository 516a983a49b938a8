namespace Snitch.Core.Abstractions.Api;

/// <summary>
/// Empty base type for API request models.
/// </summary>
public class IRequestModel
{
}
