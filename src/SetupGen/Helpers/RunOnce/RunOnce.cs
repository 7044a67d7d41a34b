using System;
using Microsoft.Win32;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.RunOnce
{
    /// <summary>
    /// Helpers for manipulating the RunOnce value to the windows registry database
    /// </summary>
    public static class RunOnce
    {
        /// <summary>
        /// Make a new RunOnce entry in the Windows Registry
        /// </summary>
        /// <param name="runOnceValueName">The run once value name.</param>
        /// <param name="runOnceComamnd">The full qualified run once comand.</param>
        /// <returns></returns>
        public static bool MakeOneRunceEntry(string runOnceValueName, string runOnceComamnd)
        {
            bool isRtMgr = true;

            if (string.IsNullOrEmpty(runOnceValueName) || string.IsNullOrEmpty(runOnceComamnd))
            {
                Logger.Instance.LogErrorMessage("Failed to write RunOnce value to the registry:");
                Logger.Instance.LogErrorMessage("The parameters runOnceValueName and runOnceComamnd must not be empty");
                isRtMgr = false;
                // Invalid arguments return false without touching the registry.
                return false;
            }

            try
            {
                // Writing under HKLM requires administrative rights. Without them the call throws,
                // and the exception is logged and rethrown.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                if (key != null)
                {
                    key.SetValue(runOnceValueName, runOnceComamnd, RegistryValueKind.String);
                }
                else
                {
                    Logger.Instance.LogErrorMessage("Failed to write RunOnce value to the registry:");
                    // A missing RunOnce key is reported through the return value, not by an
                    // exception.
                    isRtMgr = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Failed to write RunOnce value to the registry:");
                Logger.Instance.LogFatalMessage("{0}", ex.Message);
                // Every failure other than a missing key reaches the caller as an exception.
                throw;
            }

            return isRtMgr;
        }
    }
}
