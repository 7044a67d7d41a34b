using System.Diagnostics;
using System.Management;

namespace torneTec.SetupGen.Helpers.Processes
{
    /// <summary>
    /// Process relations of console programs.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// Gets the parent process of the process with the given id (WMI, Win32_Process).
        /// </summary>
        /// <param name="processId">The id of the child process.</param>
        /// <returns>The parent process, or null if it is not known or no longer running.</returns>
        public static Process GetParentProcess(int processId)
        {
            string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", processId);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject process in searcher.Get())
                {
                    try
                    {
                        return Process.GetProcessById((int)(uint)process["ParentProcessId"]);
                    }
                    catch (System.ArgumentException)
                    {
                        // the parent has already ended
                        return null;
                    }
                }
            }

            return null;
        }
    }
}
