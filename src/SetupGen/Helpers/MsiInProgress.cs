// ReSharper disable once CheckNamespace
namespace torneTec.SetupGen.Helpers
{
    using System;
    using System.Linq;
    using Microsoft.Win32;
    using torneTec.SetupGen.Logging;

    /// <summary>
    /// Class is a wrapper to check if MSI is already in progress
    /// </summary>
    public static class MsiInProgress
    {
        /// <summary>
        /// Method is used to check if an MSI is already in progress
        /// </summary>
        /// <param name="checkIntervalInSeconds">Interval of checking in seconds</param>
        /// <param name="iterationCount">Number of intervals to check</param>
        /// <returns>Status if MSI in progress</returns>
        public static bool PollIsNoMsiInProgress(int checkIntervalInSeconds, int iterationCount)
        {
            // Returns true when a check sees no InProgress key; false when the key is still
            // present on the last check.
            var isNoMsiInProgress = true;
            // An interval outside 1..1000 seconds collapses polling to a single check; the sleep
            // still runs with that interval if the key is found, so 0 or negative values reach
            // Thread.Sleep.
            if (1 > checkIntervalInSeconds || 1000 < checkIntervalInSeconds)
            {
                iterationCount = 1;
            }

            // With iterationCount 0 or less the loop never runs and the method returns its initial
            // true without touching the registry.
            for (var iterationIdx = 0; iterationIdx < iterationCount; iterationIdx++)
            {
                var found = IsMsiInProgress();
                if (!found)
                {
                    // Setting the index to the count ends the loop after this pass, so one clear
                    // check is enough to stop polling.
                    iterationIdx = iterationCount;
                    isNoMsiInProgress = true;
                }
                else if (iterationIdx >= iterationCount - 1)
                {
                    isNoMsiInProgress = false;
                    iterationIdx = iterationCount;
                }

                // Pumps the message queue so a Windows Forms caller stays responsive between the
                // blocking sleeps.
                System.Windows.Forms.Application.DoEvents();
                if (found)
                {
                    // Example: interval 5 and count 3 sleeps up to 15 seconds in total while the
                    // key keeps being found.
                    System.Threading.Thread.Sleep(1000 * checkIntervalInSeconds);
                }
            }

            return isNoMsiInProgress;
        }

        /// <summary>
        /// Method checks if there is an MSI in progress
        /// </summary>
        /// <returns>Status if MSI is in progress</returns>
        // ReSharper disable once InconsistentNaming
        private static bool IsMsiInProgress()
        {
            var stateOfSearch = false;
            Logger.Instance.LogTraceMessage("Searching registry");
            // The key opened here is never disposed; only the InProgress subkey below is wrapped
            // in using.
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer", false);
            if (key == null)
            {
                // A missing Installer key is treated the same as no install running.
                return false;
            }


            var subKeys = key.GetSubKeyNames();
            foreach (var subkey in subKeys)
            {
                // Matching by name from the enumeration gives a case-insensitive lookup;
                // duplicates cannot occur, so at most one subkey is opened.
                if (subkey.Equals("InProgress", StringComparison.OrdinalIgnoreCase))
                {
                    using (var keyToCheckValue = key.OpenSubKey(subkey, false))
                    {
                        if (null == keyToCheckValue)
                        {
                            continue;
                        }

                        var valueNames = keyToCheckValue.GetValueNames();
                        if (valueNames.Any())
                        {
                            var values = valueNames.ToDictionary(name => name, keyToCheckValue.GetValue);
                            foreach (var value in values)
                            {
                                Logger.Instance.LogWarningMessage("Found: Key: \"{0}\" ValueName \"{1}\" ValueData \"{2}\"", keyToCheckValue.Name, value.Key, value.Value);
                            }
                        }
                        else
                        {
                            Logger.Instance.LogWarningMessage("No value Found, but key exists: \"{0}\"", keyToCheckValue.Name);
                        }

                        // The key's presence alone counts as in progress, even when it holds no
                        // values.
                        stateOfSearch = true;
                    }
                }
            }

            return stateOfSearch;
        }
    }
}
