using System;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Processes
{
    using System.Diagnostics;

    /// <summary>
    /// smal class to provide the parent process of the current process to choose which behavior to use
    /// </summary>
    public static class DsParentProcess
    {
        /// <summary>
        /// Initializes static members of the <see cref="DsParentProcess"/> class.
        /// </summary>
        static DsParentProcess()
        {
            try
            {
                // Resolved only once, at type initialisation, so later changes to the parent are
                // not seen. Any failure leaves the property null.
                CurrentParentProcess = Console.GetParentProcess(Process.GetCurrentProcess().Id);
            }
            catch (Exception)
            {
                CurrentParentProcess = null;
            }
        }

        /// <summary>
        /// Gets the process of the parent process of the current process.
        /// </summary>
        /// <value>
        /// The parent process of current process.
        /// </value>
        public static Process CurrentParentProcess { get; private set; }

        /// <summary>
        /// Logs the parent process infos. if present
        /// </summary>
        public static void LogParentProcessInfos()
        {
            Logger.Instance.LogInfoMessage("------------------- Parent process information -------------------");
            // Null means the lookup failed; the log records that instead of touching the property.
            if (null == CurrentParentProcess)
            {
                Logger.Instance.LogInfoMessage("No parent process information available");
            }
            else
            {
                Logger.Instance.LogInfoMessage(String.Format("Parent process ID: {0}",CurrentParentProcess.Id));
                Logger.Instance.LogInfoMessage("Parent process Name: " + CurrentParentProcess.ProcessName);
            }
            Logger.Instance.LogInfoMessage("------------------------------------------------------------------");
       }
    }
}
