/*
 * Appends one semicolon-separated row to a shared installation history CSV under the common
 * application data folder. The row holds a timestamp, category, product name, change event,
 * current Windows account and a link to the detailed log. The folder is created if needed, and the
 * header row is written once when the file does not exist yet. Any failure is written to the setup
 * logger as a warning instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.GlobalLogging
{
    /// <summary>
    /// Class to create a global log entries in the log file C:\ProgramData\torneTec\torneTec_InstallationHistoryLog.csv.
    /// </summary>
    public class GlobalLog
    {
        /// <summary>
        /// Writes an entry to the global log file.
        /// </summary>
        /// <param name="productName">The MSI productname.</param>
        /// <param name="changeCategory">The change category [Product,torneTec Sofware].</param>
        /// <param name="changeEvent">The change event [Install, Maintenance install, Uninstall].</param>
        /// <param name="fullLogFile">The full name of the current log file.</param>
        public void CreateGlobalLogEntry(string productName, string changeCategory, string changeEvent, string fullLogFile)
        {
            // Starts as empty so the warning in the catch block has a value to print even when the
            // path itself cannot be built.
            string globalLogDataPath = string.Empty;
            string spaltenkopf;
            StringBuilder insertDataBuilder;

            // String zusammenfuehren
            try
            {
                globalLogDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"torneTec\torneTec_InstallationHistoryLog.csv");

                FileInfo globalLogFileInfo = new FileInfo(globalLogDataPath);
                DirectoryInfo dInfo = globalLogFileInfo.Directory;

                // FileInfo.Directory is null only for a root path; in that case nothing is written
                // and a warning is logged.
                if (dInfo == null)
                {
                    Logger.Instance.LogWarningMessage("Could not create History Logging in: <{0}>", globalLogFileInfo.Directory);
                    return;
                }

                if (!dInfo.Exists)
                {
                    dInfo.Create();
                }

                // The header is written only when the file is new, so existing history rows are
                // never preceded by a second header.
                if (!File.Exists(globalLogDataPath))
                {
                    spaltenkopf = @"DATE TIME;CATEGORY;SETUP VERSION;CHANGE EVENT;USERNAME;DETAIL LOGGING;";
                    // The second argument opens in append mode, so an existing file is extended
                    // and a missing one is created.
                    using (StreamWriter sw = new StreamWriter(globalLogDataPath, true))
                    {
                        sw.WriteLine(spaltenkopf);
                        sw.Close();
                        sw.Dispose();
                    }
                }

                insertDataBuilder = new StringBuilder();
                // Produces a sortable local time with hundredths of a second after a hyphen.
                string now = string.Format("{0:yyyy.MM.dd HH:mm:ss-ff}", DateTime.Now);
                insertDataBuilder.Append(now);
                insertDataBuilder.Append(@";");

                // Column order must match the header: the category goes under CATEGORY and
                // productName under SETUP VERSION.
                insertDataBuilder.Append(changeCategory);
                insertDataBuilder.Append(@";");

                insertDataBuilder.Append(productName);
                insertDataBuilder.Append(@";");

                insertDataBuilder.Append(changeEvent);
                insertDataBuilder.Append(@";");

                string name = WindowsIdentity.GetCurrent().Name;
                insertDataBuilder.Append(name);
                insertDataBuilder.Append(@";");

                // The file:\\ prefix lets the DETAIL LOGGING column be read as a link to the full
                // log file.
                insertDataBuilder.Append(@"file:\\");
                insertDataBuilder.Append(fullLogFile);
                insertDataBuilder.Append(@";");

                // write to log file
                using (StreamWriter sw = new StreamWriter(globalLogDataPath, true))
                {
                    sw.WriteLine(insertDataBuilder.ToString());
                    sw.Close();
                    sw.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any error from folder creation, file access or the identity lookup ends here.
                Logger.Instance.LogWarningMessage("Could not write history log file: '" + globalLogDataPath + "'. Reason: " + ex.Message);
            }
        }
    }
}
