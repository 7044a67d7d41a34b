using System;
using System.Diagnostics;
using System.IO;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Runs external programs and scripts.
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// Runs the command in its own folder, waits for it and collects what it writes. A .bat or .cmd file runs, as
        /// on Windows, through the command interpreter named by ComSpec (cmd.exe when it is unset).
        /// </summary>
        /// <param name="command">The program or script to run.</param>
        /// <param name="arguments">Its command line arguments.</param>
        /// <param name="hidden">Run without a window.</param>
        /// <param name="output">Standard output and standard error of the command.</param>
        /// <returns>The exit code of the command.</returns>
        public static int ExecuteCommandEx(FileInfo command, string arguments, bool hidden, out string output)
        {
            Logger.Instance.LogTraceMessage("Executing \"" + command.FullName + "\" " + arguments);
            var startInfo = new ProcessStartInfo(command.FullName, arguments)
            {
                WorkingDirectory = command.DirectoryName,
                UseShellExecute = false,
                CreateNoWindow = hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (command.Extension.Equals(".bat", StringComparison.OrdinalIgnoreCase) || command.Extension.Equals(".cmd", StringComparison.OrdinalIgnoreCase))
            {
                startInfo.FileName = Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe";
                startInfo.Arguments = ("/c \"" + command.FullName + "\" " + arguments).TrimEnd();
            }

            using (Process process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                Logger.Instance.LogTraceMessage("\"" + command.Name + "\" ended with " + process.ExitCode + ": " + output);
                return process.ExitCode;
            }
        }
    }
}
