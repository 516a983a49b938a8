/*
 * Declares Teredo setup: an initialisation that reports success, then install, restart, enable and
 * disable steps.
 */
namespace Snitch.Core.Abstractions.Client
{
    public interface ITeredoManager
    {
        Task<bool> InitializeAsync();
        Task InstalTeredo();
        Task RestartTeredo();
        Task EnabledTeredo();
        Task DisableTeredo();
    }
}
