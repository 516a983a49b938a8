namespace Snitch.Core.Abstractions;

public static class WinUtilsPath
{
    public static string TaskManager { get; } = @"C:\Windows\System32\taskmgr.exe";
    public static string CMD { get; } = @"C:\Windows\System32\cmd.exe";
    public static string PowerShell { get; } = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe";
    /// <summary>
    /// Holds a program plus its argument, so it must be split before being used as a process file
    /// name.
    /// </summary>
    public static string Services { get; } = @"C:\Windows\System32\mmc.exe services.msc";
    public static string MMC { get; } = @"C:\Windows\System32\mmc.exe";
    public static string Regedit { get; } = @"C:\Windows\System32\regedit.exe";
    public static string MonitorResources { get; } = @"C:\Windows\System32\resmon.exe";
}
