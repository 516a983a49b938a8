// Shared by the Windows host stand-ins in stubs/: the folder that holds the host's state
// (WMI instances, accounts, counters, phone book, display). Set SNITCH_HOST_DIR to point at it.
namespace Stubs;

internal static class HostState
{
    public static string Dir => Environment.GetEnvironmentVariable("SNITCH_HOST_DIR") ?? "host";

    public static string PathOf(params string[] parts) => Path.Combine(new[] { Dir }.Concat(parts).ToArray());
}
