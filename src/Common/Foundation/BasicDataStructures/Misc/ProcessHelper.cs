/*
 * Runs an external command as a child process without a window, captures its standard output and
 * error, and returns the exit code together with both texts. The steerer supplies settings
 * (working directory, wait time) through Query and receives the trace and error reports. The
 * caller decides which exit codes count as success.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public static class ProcessHelper
    {
        #region Methods

        /// <summary>
        /// Only exit code 0 counts as success.
        /// </summary>
        public static Triple<int, string, string> ExecuteCommand (ISteerer steerer, string cmd, string args)
        {
            return ExecuteCommand(steerer, cmd, args, rC => rC == 0);
        }

        public static Triple<int, string, string> ExecuteCommand (ISteerer steerer, string cmd, string args,
            Functor<int, bool> isExitCodeAllowedFunctor)
        {
            var proc = new Process();
            proc.StartInfo.CreateNoWindow = true;
            // Used only when the steerer returns an existing DirectoryInfo; otherwise the working
            // directory is left unset.
            var directory = steerer.Query("WorkingDirectory") as DirectoryInfo;
            if (directory != null && directory.Exists)
                proc.StartInfo.WorkingDirectory = directory.FullName;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.FileName = cmd;
            // fullCmd is built only for the trace message; the process receives cmd and args
            // separately.
            var fullCmd = cmd;
            if (args != null && args != "")
                fullCmd += " " + args;
            proc.StartInfo.Arguments = args;
            steerer.Trace("Executing", new object[] {fullCmd, directory});

            try
            {
                // A start failure is rethrown with the command text, and the original exception is
                // kept as the inner exception.
                proc.Start();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not start command: '" + cmd + "'", ex);
            }

            // The data handlers run on other threads, so each builder is locked while lines are
            // appended. Every received line, including the null that ends a stream, is appended
            // with a line break.
            var sBOutput = new StringBuilder();
            proc.OutputDataReceived += (sender, e) =>
            {
                lock (sBOutput)
                {
                   sBOutput.AppendLine(e.Data);
                }
            };
            var sBError = new StringBuilder();
            proc.ErrorDataReceived += (sender, e) =>
            {
                lock (sBError)
                {
                    sBError.AppendLine(e.Data);
                }
            };
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            // The default wait is 7,200,000 ms, which is two hours. A value from the steerer must
            // be a boxed int, or the cast throws.
            var milliseconds = 7200000;


            var millisecondsO = steerer.Query("waitForProcessMilliseconds");
            if (millisecondsO != null)
                milliseconds = (int)millisecondsO;
            var exitedInTime = proc.WaitForExit(milliseconds);
            // On timeout the process is killed and given up to one more minute to exit. If it
            // still runs, only an error is reported.
            if (!proc.HasExited)
            {
                steerer.Error("Terminating", new object[] {proc});
                proc.Kill();
                proc.WaitForExit(60*
                                 1000);
                if (!proc.HasExited)
                    steerer.Error("Termination did not succeed", new object[] {proc});
            }

            proc.Refresh();
            var exitCode = proc.ExitCode;
            // After an exit within the time limit, the wait without a limit also waits until both
            // output streams have been read to their end.
            if (exitedInTime)
                proc.WaitForExit();
            Thread.Sleep(10);
            proc.CancelOutputRead();
            proc.CancelErrorRead();
            var output = sBOutput.ToString();
            var error = sBError.ToString();
            // Lets the steerer record the process and both texts; the return value is ignored.
            steerer.Query("logExecuteCommand", proc, output, error);
            // A rejected exit code is reported through steerer.Error, but the result is still
            // returned. For accepted codes both texts are only traced.
            if (!isExitCodeAllowedFunctor.Invoke(exitCode))
                steerer.Error("Command encountered a problem", new object[] {proc, error, output});
            else
            {
                steerer.Trace("StandardOutput", new object[] {output});
                steerer.Trace("StandardError", new object[] {error});
            }

            proc.Close();
            return new Triple<int, string, string>(exitCode, output, error);
        }
        #endregion
    }
}
