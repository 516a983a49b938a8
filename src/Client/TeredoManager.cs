using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Snitch.Client;

/// <summary>
/// Prepares the Teredo adapter by running netsh commands through cmd. Execute throws on a nonzero
/// exit.
/// </summary>
public class TeredoManager
{
    private int TeredoIndex;
    private ILogger Logger;

    public TeredoManager()
    {
        Logger = NullLogger.Instance;
    }

    public TeredoManager(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// Runs synchronously. The result reflects only the adapter lookup; a failed enable or disable
    /// is just logged.
    /// </summary>
    public bool InitializeAsync()
    {
        EnabledTeredo();
        var result = GetTeredoIndex();
        // Disabled again whatever the lookup found, so the adapter is left off after the check.
        DisableTeredo();

        return result;
    }

    public void InstalTeredo()
    {
    }

    public void RestartTeredo()
    {
        try
        {
            // Disable first, so the following enable starts the client from a fresh state.
            Execute("netsh int teredo set state disable");
            Execute("netsh int teredo set state type=enterpriseclient");
        }
        catch (Exception e)
        {
            Logger.LogError("RestartTeredo() error: ");
            Logger.LogError(e.Message);
        }
    }

    public bool SetServer()
    {
        try
        {
            // Fixed server name with default refresh interval and client port. Returns false when
            // netsh fails.
            Execute(
                "netsh interface teredo set state servername=teredo.trex.fi refreshinterval=default clientport=default");
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("SetServer() error: ");
            Logger.LogError(e.Message);
            return false;
        }
    }

    public bool EnabledTeredo()
    {
        try
        {
            Execute("netsh int teredo set state type=enterpriseclient");
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("EnabledTeredo() error: ");
            Logger.LogError(e.Message);
            return false;
        }
    }

    public bool DisableTeredo()
    {
        try
        {
            Execute("netsh int teredo set state disable");
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("DisableTeredo() error: ");
            Logger.LogError(e.Message);
            return false;
        }
    }

    public bool PrepareTeredo()
    {
        // Tries once, sets the server, then tries once more. Returns false only if both lookups
        // miss the adapter.
        if (!InitializeAsync())
        {
            Logger.LogError("Teredo adapter not found. Trying to reinstall ...");
            SetServer();


            if (!InitializeAsync())
            {
                Logger.LogCritical("Reinstallation of Teredo failed. Closing the application ...");

                return false;
            }

            Logger.LogTrace("Reinstallation of Teredo is successful.");
        }

        Logger.LogDebug("PrepareTeredo completed");

        return true;
    }

    public bool GetTeredoIndex()
    {
        foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
        {
            // Case-sensitive match on the interface name; the first match wins.
            if (!n.Name.Contains("Teredo")) continue;

            // Set only on success, so a failed lookup keeps the previous index.
            TeredoIndex = n.GetIPProperties().GetIPv6Properties().Index;

            return true;
        }

        Logger.LogError("Teredo Interface not found");
        return false;
    }
    
    /// <summary>
    /// Runs one command line through cmd /C and returns the stdout lines. Throws if the start fails
    /// or the exit code is nonzero.
    /// </summary>
    public List<string> Execute(string arguments = null)
    {
        var process = new Process();
        process.StartInfo.FileName = "cmd";
        if (!string.IsNullOrEmpty(arguments))
        {
            process.StartInfo.Arguments = "/C " + arguments;
        }

        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.Verb = "runas";
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.RedirectStandardOutput = true;
        var stdOutput = new List<string>();
        // Stdout is read asynchronously and stderr synchronously, since reading both synchronously
        // can deadlock when a pipe buffer fills. The end-of-stream callback passes null Data, so
        // the list can end with a null entry.
        process.OutputDataReceived += (sender, args) => stdOutput.Add(args.Data);
        string stdError = null;
        try
        {
            process.Start();
            process.BeginOutputReadLine();
            stdError = process.StandardError.ReadToEnd();
            // Called after ReadToEnd, and the parameterless overload also waits for the async
            // stdout handler to drain.
            process.WaitForExit();
        }
        catch (Exception e)
        {
            process.Dispose();
            // Quotes the command line in the message and keeps the original error as the inner
            // exception.
            throw new Exception("OS error while executing " + Format("cmd", arguments) + ": " + e.Message, e);
        }

        if (process.ExitCode == 0)
        {
            process.Dispose();
            return stdOutput;
        }
        else
        {
            // Message lists stderr first, then stdout, e.g. "'cmd netsh ...' finished with exit
            // code = 1: ...".
            var message = new StringBuilder();
            if (!string.IsNullOrEmpty(stdError))
            {
                message.AppendLine(stdError);
            }

            if (stdOutput.Count != 0)
            {
                message.AppendLine("Std output:");
                foreach (var s in stdOutput)
                {
                    message.AppendLine(s);
                }
            }

            var exitCode = process.ExitCode;
            process.Dispose();
            throw new Exception(Format("cmd", arguments) + " finished with exit code = " + exitCode + ": " +
                                message);
        }
    }

    private string Format(string filename, string arguments)
    {
        // Quotes command and arguments, e.g. ("cmd", "netsh x") gives "'cmd netsh x'", and null
        // arguments give "'cmd'".
        return "'" + filename +
               ((string.IsNullOrEmpty(arguments)) ? string.Empty : " " + arguments) +
               "'";
    }
}
