/*
 * Finds which programs listed in one section of an INI file are running, and stops them by name.
 * CheckRunningPrograms collects every value under the section, then keeps only the names that
 * match a live process. Its output list can be handed to KillProceses, which kills each matching
 * process. Both methods drop a trailing ".exe" before matching.
 */
using torneTec.SetupGen.Helpers.IniFile;
using torneTec.SetupGen.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace torneTec.SetupGen.Helpers
{
    public static class RunningPrograms
    {
        /// <summary>
        /// Returns false when the section name is null or empty or the file can't be read;
        /// otherwise true. This holds even when nothing is running, so callers must check the list
        /// to see if programs are running.
        /// </summary>
        public static bool CheckRunningPrograms(string programsFile, string iniSectionName, out IList<string> listProcesses)
        {
            listProcesses = new List<string>();
            listProcesses.Clear();
            // The list is already empty here, so an invalid section name yields false with no
            // entries.
            if (string.IsNullOrEmpty(iniSectionName))
            {
                Logger.Instance.LogFatalMessage("Invalid parameter: iniSectionName must not be NULL or empty!");
                return false;
            }

            bool succeeded = true;

            Logger.Instance.LogInfoMessage("Loading process list file \"{0}\".", programsFile);

            IniFileHandler iniFile = new IniFileHandler();
            try
            {
                iniFile.ReadFile(programsFile);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't read process list file \"{0}\", reason: \"{1}\".", new object[] {programsFile, ex.Message});
                Logger.Instance.LogFatalMessage(Logger.Instance.GetFullStackTrace(ex));
                succeeded = false;
            }
            Section section = iniFile.GetSection(iniSectionName);
            if (section != null)
            {
                foreach (string process in section.Settings.Keys)
                {
                    // One key can carry several values; every value becomes an entry and the key
                    // itself is ignored.
                    IList<string> processList = section.Settings[process];
                    foreach (string p in processList)
                    {
                        listProcesses.Add(p);
                    }
                }
            }

            // A copy is looped over because entries are removed from listProcesses during the
            // loop.
            foreach (string process in new List<string>(listProcesses))
            {
                // Process names carry no extension, so "notepad.exe" becomes "notepad"; any other
                // name is used as is.
                string processName = process.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                    ? process.Substring(0, process.Length - 4) : process;
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Length == 0)
                {
                    listProcesses.Remove(process);
                }
                else
                {
                    Logger.Instance.LogTraceMessage("   [" + iniSectionName + "] process: \"{0}\" is still running.", processName);
                }
            }
            return succeeded;
        }

        public static void KillProceses(IList<string> listProcessesToKill)
        {
            if (listProcessesToKill == null)
            {
                throw new ArgumentNullException(Resources.Error_ProcessListNotInitialized);
            }
            if (!listProcessesToKill.Any())
            {
                return;
            }
            foreach (string process in listProcessesToKill)
            {
                string processName = process.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                    ? process.Substring(0, process.Length - 4) : process;
                // Case-sensitive exact match against every process, so all instances of a program
                // are killed.
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.ProcessName == processName)
                    {
                        Logger.Instance.LogInfoMessage("Stopping process: {0}", processName);
                        p.Kill();
                        // Waits at most 4000 ms per process and then moves on, even if it hasn't
                        // exited yet.
                        p.WaitForExit(4000);
                    }
                }
            }
        }
    }
}
