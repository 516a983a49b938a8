using System.Diagnostics;
using System.Text;

namespace LanteTia.Classes
{
    /// <summary>
    /// Runs PowerShell commands. Execute throws when the start fails or the exit code is nonzero.
    /// </summary>
    public static class CMDUtil
    {
        /// <summary>
        /// Runs one command through powershell -Command and returns the stdout lines.
        /// </summary>
        public static List<string> Execute(string command)
        {
            var process = new Process();
            process.StartInfo.FileName = "powershell";
            process.StartInfo.Arguments = "-NoProfile -NonInteractive -Command " + command;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            var stdOutput = new List<string>();
            // Stdout is read asynchronously and stderr synchronously, so neither pipe can fill up
            // and block the other.
            process.OutputDataReceived += (sender, args) => { if (args.Data != null) stdOutput.Add(args.Data); };
            string stdError;
            try
            {
                process.Start();
                process.BeginOutputReadLine();
                stdError = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            catch (Exception e)
            {
                process.Dispose();
                throw new Exception("OS error while executing 'powershell " + command + "': " + e.Message, e);
            }

            var exitCode = process.ExitCode;
            process.Dispose();
            if (exitCode == 0)
            {
                return stdOutput;
            }

            var message = new StringBuilder();
            if (!string.IsNullOrEmpty(stdError))
            {
                message.AppendLine(stdError);
            }
            foreach (var s in stdOutput)
            {
                message.AppendLine(s);
            }
            throw new Exception("'powershell " + command + "' finished with exit code = " + exitCode + ": " + message);
        }
    }
}
