// Stand-in for cmd.exe, Windows' command interpreter (Linux has none); the program starts .bat and .cmd files through
// the interpreter named by ComSpec. On "/c <script>" it runs the script's lines: "@echo off", "rem" and "::" lines are
// skipped, "set NAME=VALUE" sets a variable, "exit /b N" ends with N; %NAME% is replaced from the environment (empty
// when unset). Every other line, after that replacement and with its backslashes turned into slashes (the
// installation's paths are in Windows form), goes to /bin/sh -c.
// Exit code: exit /b's, else the last line's (0 for none); 1 with a message for a command line other than /c <script>.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace CmdStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("/c", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("cmd stand-in: usage: cmd /c <script>");
                return 1;
            }
            int exitCode = 0;
            foreach (string raw in File.ReadAllLines(args[1].Trim('"')))
            {
                string line = Regex.Replace(raw.Trim(), "%([^%]+)%", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? "");
                string lower = line.ToLowerInvariant();
                Match exit = Regex.Match(lower, @"^exit\s+/b\s+(-?\d+)$");
                if (line.Length == 0 || lower == "@echo off" || lower == "rem" || lower.StartsWith("rem ") || line.StartsWith("::"))
                {
                    continue;
                }
                if (exit.Success)
                {
                    return int.Parse(exit.Groups[1].Value);
                }
                if (lower.StartsWith("set ") && line.Contains("="))
                {
                    string assignment = line.Substring(4);
                    int eq = assignment.IndexOf('=');
                    Environment.SetEnvironmentVariable(assignment.Substring(0, eq), assignment.Substring(eq + 1));
                    continue;
                }
                // Mono splits the arguments as Windows does: a quote inside the quoted command is written \"
                string command = line.Replace('\\', '/').Replace("\"", "\\\"");
                using (Process sh = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false }))
                {
                    sh.WaitForExit();
                    exitCode = sh.ExitCode;
                }
            }
            return exitCode;
        }
    }
}
