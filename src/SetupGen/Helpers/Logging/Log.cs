/*
 * Writes diagnostic trace blocks about the running installer to the shared logger. One method
 * records the executable, its version and the working directory. It then lists the .exe and .dll
 * files in the startup folder with their file and product versions, and the .config files with
 * their creation date. The other method dumps the process environment variables and then the
 * machine-level ones. Both methods are static and keep no state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// A class that is responsible for containing logging helper methods
    /// </summary>
    public sealed class Log
    {
        /// <summary>
        /// Performs a File version and path logging for the executables in the installer folder.
        /// </summary>
        public static void LogExecutableVersionAndPath()
        {
            Logger.Instance.LogTraceMessage("----------------------------- Begin: -----------------------------");
            Logger.Instance.LogTraceMessage("Executable: \"{0}\"", Application.ExecutablePath);
            // The "(release)" tag is a fixed literal and is added regardless of how the build was
            // made.
            Logger.Instance.LogTraceMessage("Executable version: {0} {1}", Application.ProductVersion, "(release)");
            Logger.Instance.LogTraceMessage("Current directory: {0}", Directory.GetCurrentDirectory());
            Logger.Instance.LogTraceMessage("Collected file information:");

            try
            {
                // The startup folder of the executable is scanned, not the current directory
                // logged above, which can differ.
                var installerFolder = new DirectoryInfo(Application.StartupPath);
                foreach (var file in installerFolder.GetFiles("*.exe"))
                {
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                    Logger.Instance.LogTraceMessage("File: \"{0}\" file version: \"{1}\" product version: \"{2}\" ", file.FullName, fileVersionInfo.FileVersion, fileVersionInfo.ProductVersion);
                }

                foreach (var file in installerFolder.GetFiles("*.dll"))
                {
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                    Logger.Instance.LogTraceMessage("File: \"{0}\" file version: \"{1}\" product version: \"{2}\" ", file.FullName, fileVersionInfo.FileVersion, fileVersionInfo.ProductVersion);
                }

                // Config files carry no version resource, so their creation date stands in as the
                // version text.
                foreach (var file in installerFolder.GetFiles("*.config"))
                {
                    var fileCreationTime = file.CreationTime;
                    string fileTimestamp = fileCreationTime.ToLongDateString();
                    Logger.Instance.LogTraceMessage("File: \"{0}\" version: \"{1}\"", file.FullName, fileTimestamp);
                }
            }
            catch (IOException ex)
            {
                // These exceptions are only written to standard error. They end the file listing
                // early, but the closing separator is still logged; other exception types
                // propagate to the caller.
                Console.Error.WriteLine(ex.Message);
            }
            catch (PlatformNotSupportedException ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            catch (System.Security.SecurityException ex)
            {
                Console.Error.WriteLine(ex.Message);
            }

            Logger.Instance.LogTraceMessage("------------------------------------------------------------------");
        }

        /// <summary>
        /// Generates a debug helper log output for environment variables.
        /// </summary>
        public static void LogEnvars()
        {
            Logger.Instance.LogTraceMessage("------------------------------------------------------------------");
            Logger.Instance.LogInfoMessage("EnvironmentVariables for this process: ");
            // Shows the effective variables of this process, which can differ from the machine
            // values listed afterwards.
            IDictionary environmentVariables = Environment.GetEnvironmentVariables();

            foreach (DictionaryEntry de in environmentVariables)
            {
                // Values are logged at info level while the separators use trace level, so the
                // separators may be filtered out while the values remain.
                Logger.Instance.LogInfoMessage("  {0} = {1}", de.Key, de.Value);
            }

            Logger.Instance.LogTraceMessage("------------------------------------------------------------------");
            Logger.Instance.LogInfoMessage("System EnvironmentVariables: ");

            // Machine-level variables are read separately. A failure here is not caught and
            // reaches the caller.
            IDictionary environmentVariablesSystem = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);

            foreach (DictionaryEntry de in environmentVariablesSystem)
            {
                Logger.Instance.LogInfoMessage("  {0} = {1}", de.Key, de.Value);
            }

            Logger.Instance.LogTraceMessage("------------------------------------------------------------------");
        }
    }
}
