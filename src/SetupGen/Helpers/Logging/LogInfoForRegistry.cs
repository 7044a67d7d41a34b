/*
 * Stores, reads and deletes a TempLogDir string value under a fixed HKEY_LOCAL_MACHINE key that
 * names a directory for temporary debug logs. The setter normalizes the path to end with a
 * backslash, and the getter returns an empty string when the value is missing or cannot be read.
 * All three methods open the key with CreateSubKey, so each of them creates the key if it is
 * absent and needs write access to that part of the registry.
 */
using System;
using Microsoft.Win32;
using torneTec.SetupGen.Logging;
using RegistryKey=Microsoft.Win32.RegistryKey;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// Class to create log info registry key for the global log.
    /// </summary>
    public static class LogInfoForRegistry
    {
        /// <summary>
        /// Creates the registry key value for a temporary log location.
        /// </summary>
        /// <param name="directoryString">The directory string.</param>
        public static void SetRegistryInfoForLog(string directoryString)
        {
            try
            {
                // A null or empty directory leaves any stored value unchanged.
                if (string.IsNullOrEmpty(directoryString))
                {
                    return;
                }

                // For example, "C:\Temp" is stored as "C:\Temp\", so readers can append a file
                // name directly.
                if (!directoryString.EndsWith(@"\"))
                {
                    directoryString += @"\";
                }

                // Writing under HKEY_LOCAL_MACHINE usually needs elevation. Without it this throws
                // and is reported as the warning below.
                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(Constants.InstallToolPathExtensionRegKeyName))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue("TempLogDir", directoryString);
                        Logger.Instance.LogTraceMessage("Set TempLogDir in Registry to <{0}>", directoryString);
                        subKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no sign that the value was not
                // written.
                Logger.Instance.LogWarningMessage("Failed to create key \"TempLogDir\". Reason : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Gets the value from the Registry to log a temporary directory , for example to generate debugging information.
        /// </summary>
        /// <returns>The directory to be used for debug helper logs.</returns>
        public static string GetRegistryInfoForLog()
        {
            string directoryString = string.Empty;
            try
            {
                // Reading also goes through CreateSubKey, so even a lookup creates the key and
                // needs write rights.
                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(Constants.InstallToolPathExtensionRegKeyName))
                {
                    if (subKey != null)
                    {
                        // The cast throws if TempLogDir was stored as a non-string type; the catch
                        // then returns an empty string.
                        directoryString = (string)subKey.GetValue("TempLogDir", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Failed to get value from \"TempLogDir\". Reason : {0}", ex.Message);
                return string.Empty;
            }

            return directoryString;
        }

        /// <summary>
        /// Removes directory registry information.
        /// </summary>
        public static void RemoveRegistryInfoForLog()
        {
            try
            {
                // Opened the same way as in the other two methods, so removing the value can still
                // leave an empty key behind.
                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(Constants.InstallToolPathExtensionRegKeyName))
                {
                    if (subKey != null)
                    {
                        // A missing value is ignored.
                        subKey.DeleteValue("TempLogDir", false);
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                // Only these listed exception types are handled, each written to standard error;
                // any other type reaches the caller.
                Console.Error.WriteLine(e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                Console.Error.WriteLine(e.Message);
            }
            catch (System.IO.IOException e)
            {
                Console.Error.WriteLine(e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.Error.WriteLine(e.Message);
            }
            catch (ObjectDisposedException e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }
}
