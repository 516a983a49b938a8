namespace Snitch.Core.Logging.ConsoleProvider;

/// <summary>
/// Used for lexical scoping
/// </summary>
class ConsoleScope : IDisposable
{
    private string _localScope;
    /// <summary>
    /// Static, so the scope list is shared by every ConsoleScope in the process.
    /// </summary>
    private static List<string> _scopes { get; set; } = new();

    public ConsoleScope(string scope)
    {
        _localScope = scope;
        _scopes.Add(_localScope);
    }

    /// <summary>
    /// Get the Scopes
    /// </summary>
    public static List<string> Scopes => _scopes.ToList();

    /// <summary>
    /// Releasing unused resources or performing other cleanup operations before Garbage Collection
    /// </summary>
    public void Dispose()
    {
        // List.Remove drops the first equal entry, so a duplicate scope name removes the earliest
        // one.
        _scopes.Remove(_localScope);
    }

    private static string GetScope()
    {
        if (_scopes.Count == 0)
        {
            return "";
        }

        var result = "";
        foreach (var item in _scopes)
        {
            result += "[" + item + "]";
        }

        // Trims the outer brackets: scopes "A" and "B" give "[A][B]", returned as "A][B".
        return result[1..^1];
    }
}
