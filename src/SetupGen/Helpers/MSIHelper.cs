using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Microsoft.Win32;


using torneTec.SetupGen.Logging;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.RunOnce;
using torneTec.SetupGen.Helpers;


namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// A helper class to get information about Windows installer files and installed products by using MSI API calls.
    /// </summary>
    public class MSIHelper
    {
        /// <summary>
        /// Static counter to identify unique runonce entry names
        /// </summary>
        private static int numRunOnceValuesCreated;


        /// <summary>
        /// Install a windows installer using Msiexec.exe or MSI API calls.
        /// 
        /// Attention: The method does never obfuscate the installation log file!
        /// </summary>
        /// <param name="msiFileName">Specifies the msi file that is to be installed.</param>
        /// <param name="destinationDirName">The directory into which the msi file should be copied.</param>
        /// <param name="forceRepair">Defines if a repair of the files is to taken (even if the product is already installed).</param>
        /// <param name="killProcesses">A list containing all processes to be closed before installation.</param>
        /// <returns>0 if successful, 1 if successful and reboot required, 2 if an admin reboot is required.</returns>
        /// <exception cref="MSIHelperException">If anything went wrong in the method itself or in the processing underlaying MSI code.</exception>
        public static int InstallSingleMSIFile(string msiFileName, string destinationDirName, bool forceRepair, IList<string> killProcesses = null)
        {
            return InstallSingleMSIFile(msiFileName, null, destinationDirName, forceRepair, false, killProcesses);
        }

        /// <summary>
        /// Install a windows installer using Msiexec.exe or MSI API calls.
        /// 
        /// Attention: The method does never obfuscate the installation log file!
        /// </summary>
        /// <param name="msiFileName">Specifies the msi file that is to be installed.</param>
        /// <param name="destinationDirName">The directory into which the msi file should be copied.</param>
        /// <param name="forceRepair">Defines if a repair of the files is to taken (even if the product is already installed).</param>
        /// <param name="rebootOnModify">Force a reboot when the msi is installed or repaired.</param>
        /// <returns>0 if successful, 1 if successful and reboot required, 2 if an admin reboot is required.</returns>
        /// <exception cref="MSIHelperException">If anything went wrong in the method itself or in the processing underlaying MSI code.</exception>
        public static int InstallSingleMSIFile(string msiFileName, string destinationDirName, bool forceRepair, bool rebootOnModify)
        {
            return InstallSingleMSIFile(msiFileName, null, destinationDirName, forceRepair, rebootOnModify);
        }

        /// <summary>
        /// Install a windows installer using Msiexec.exe or MSI API calls.
        /// 
        /// Attention: The method does never obfuscate the installation log file!
        /// </summary>
        /// <param name="msiFileName">Specifies the msi file that is to be installed.</param>
        /// <param name="additionalFilesToCopy">List of filenames of additional files that are copied into the destination directory if the msi is copied as well.</param>
        /// <param name="destinationDirName">The directory into which the msi file should be copied.</param>
        /// <param name="forceRepair">Defines if a repair of the files is to taken (even if the product is already installed).</param>
        /// <param name="rebootOnModify">Force a reboot when the msi is installed or repaired.</param>
        /// <param name="killProcesses">A list containing all processes to be closed before installation.</param>
        /// <returns>0 if successful, 1 if successful and reboot required, 2 if an admin reboot is required.</returns>
        /// <exception cref="MSIHelperException">If anything went wrong in the method itself or in the processing underlaying MSI code.</exception>
        public static int InstallSingleMSIFile(string msiFileName, string[] additionalFilesToCopy, string destinationDirName, bool forceRepair, bool rebootOnModify = false, IList<string> killProcesses = null)
        {
            bool rebootRequired = false;
            bool adminRebootRequired = false;
            string strMessage;
            if (string.IsNullOrEmpty(msiFileName))
            {
                strMessage = string.Format("Parameter msiFilename must not be empty.");
                Logger.Instance.LogErrorMessage(strMessage);
                throw new MSIHelperException(strMessage);
            }

            if (additionalFilesToCopy == null)
            {
                additionalFilesToCopy = new string[] { };
            }

            // Check msi file, get product code an version
            FileInfo fiSourceMsi;
            try
            {
                fiSourceMsi = new FileInfo(msiFileName);
            }
            catch (Exception e)
            {
                strMessage = string.Format("Can't get FileInfo for MSI file \"{0}\". Exception: \"{1}\".", msiFileName, e.Message);
                Logger.Instance.LogErrorMessage(strMessage);
                throw new MSIHelperException(strMessage);
            }

            if (fiSourceMsi == null || !fiSourceMsi.Exists)
            {
                strMessage = string.Format("File \"{0}\" does not exist.", msiFileName);
                Logger.Instance.LogErrorMessage(strMessage);
                throw new MSIHelperException(strMessage);
            }

            string sourceMsiDir = Filesystem.EndWithPathSeperator(fiSourceMsi.Directory.FullName);
            string sourceMsiProductCode;
            string sourceMsiVersionStr;
            MsiVersion sourceMsiVersion;
            try
            {
                sourceMsiProductCode = GetMsiProductCodeProperty(fiSourceMsi.FullName);
                sourceMsiVersionStr = GetMsiProductVersionProperty(fiSourceMsi.FullName);
                sourceMsiVersion = new MsiVersion(sourceMsiVersionStr);
            }
            catch (Exception e)
            {
                strMessage = string.Format("Can't get product code and/or version from MSI file \"{0}\". Exception: \"{1}\".", fiSourceMsi.FullName, e.Message);
                Logger.Instance.LogErrorMessage(strMessage);
                throw new MSIHelperException(strMessage);
            }




            // for decisions where to copy the msi file to and which msi file to install from do:
            // destination msi may not exist - copies we may need
            // identify file to install from 
            // identify version of msi to copy
            bool copyRequired = false;

            FileInfo fiSourceMsiForInstall = fiSourceMsi;

            FileInfo fiDestinationMsi;


            if (string.IsNullOrEmpty(destinationDirName))
            {
                Logger.Instance.LogTraceMessage("No destination directory. No need to copy.");
                fiDestinationMsi = null;
            }
            else
            {
                string destMsiLocation = Filesystem.EndWithPathSeperator(destinationDirName) + fiSourceMsi.Name;
                try
                {
                    fiDestinationMsi = new FileInfo(destMsiLocation);
                }
                catch (Exception e)
                {
                    strMessage = string.Format("Can't get FileInfo for destination file \"{0}\". Exception: \"{1}\".", destMsiLocation, e.Message);
                    Logger.Instance.LogErrorMessage(strMessage);
                    throw new MSIHelperException(strMessage);
                }

                if (!fiDestinationMsi.Exists)
                {
                    strMessage = string.Format("Destination file \"{0}\" does not exist.", destMsiLocation);
                    Logger.Instance.LogInfoMessage(strMessage);
                    copyRequired = true;
                }
                else
                {
                    string destMsiProductCode;
                    string destMsiVersionStr;
                    MsiVersion destMsiVersion;

                    try
                    {
                        destMsiProductCode = GetMsiProductCodeProperty(fiDestinationMsi.FullName);
                        destMsiVersionStr = GetMsiProductVersionProperty(fiDestinationMsi.FullName);
                        destMsiVersion = new MsiVersion(destMsiVersionStr);
                    }
                    catch (Exception e)
                    {
                        strMessage = string.Format(
                            "Can't get product code and/or version from destination file \"{0}\". Exception: \"{1}\".",
                            fiDestinationMsi.FullName, e.Message);
                        Logger.Instance.LogErrorMessage(strMessage);
                        throw new MSIHelperException(strMessage);
                    }

                    if (sourceMsiProductCode.ToUpper() != destMsiProductCode.ToUpper())
                    {
                        strMessage = string.Format(
                            "Source and destination product code are different! Source: \"{0}\", destination: \"{1}\".",
                            sourceMsiProductCode, destMsiProductCode);
                        Logger.Instance.LogErrorMessage(strMessage);
                        throw new MSIHelperException(strMessage);
                    }

                    if (sourceMsiVersion > destMsiVersion)
                    {
                        Logger.Instance.LogTraceMessage(
                            "Source version greater than destination file version. Copy requested.");
                        copyRequired = true;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage(
                            "Source version not greater than destination file version. No copy required.");
                    }
                }

                // Once a destination directory is given, installation always runs from the
                // destination path, even when no copy is needed. The copy below must therefore
                // succeed before the install step reads that file.
                fiSourceMsiForInstall = fiDestinationMsi;
            }







            // The Common Files 64 copy is decided only when a destination directory is given; it
            // mirrors the destination's path below the 32-bit Common Files folder into the 64-bit
            // Common Files folder, so both views hold the same package version.
            bool copyToCommonFiles64Required = false;
            FileInfo fiDestinationMsiForCommonFiles64 = null;

            // if a destination directory is given and we are on a framework64 system (our own installers write to targetdir/Framework64!) 
            if (!string.IsNullOrEmpty(destinationDirName))
            {
                var commonFilesFolder = Filesystem.EndWithPathSeperator(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86));
                string commonFiles64Folder = string.Empty;
                try
                {
                    // Reads the 64-bit registry view explicitly, because a 32-bit process would
                    // otherwise be redirected and get the x86 Common Files path. Any failure here,
                    // including a missing key or value, leaves commonFiles64Folder empty, and the
                    // 64-bit copy is skipped.
                    commonFiles64Folder = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                        .OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion")
                        .GetValue("CommonFilesDir").ToString();
                }
                catch
                { }

                Logger.Instance.LogTraceMessage("commonFilesFolder:   \"{0}\".", commonFilesFolder);
                Logger.Instance.LogTraceMessage("commonFiles64Folder: \"{0}\".", commonFiles64Folder);

                if (!string.IsNullOrEmpty(commonFiles64Folder))
                {
                    Logger.Instance.LogTraceMessage(
                        "commonFiles64Folder is set. Checking if we need to copy to there too.");

                    // The destination path gets a trailing separator before the prefix test. The
                    // comparison is ordinal and case-sensitive, so a differently cased destination
                    // path is not recognised as lying under Common Files.
                    if (Filesystem.EndWithPathSeperator(fiDestinationMsi.FullName).StartsWith(commonFilesFolder))
                    {
                        // Example: with Common Files x86 as "C:\Program Files (x86)\Common Files\"
                        // and a destination directory of "C:\Program Files (x86)\Common
                        // Files\A\B", the suffix is "A\B", and the 64-bit target becomes
                        // "<CommonFilesDir>\A\B\<msi name>".
                        var targetSuffix = Filesystem.EndWithPathSeperator(fiDestinationMsi.DirectoryName).Substring(commonFilesFolder.Length);
                        string destFilenameForCommonFiles64 = Path.Combine(commonFiles64Folder, targetSuffix, fiSourceMsi.Name);

                        Logger.Instance.LogTraceMessage(
                            "targetDir starts with commonFilesFolder, suffix: \"{0}\"", targetSuffix);

                        try
                        {
                            fiDestinationMsiForCommonFiles64 = new FileInfo(destFilenameForCommonFiles64);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.LogErrorMessage(
                                "Can't get FileInfo for destination file64 \"{0}\". Exception: \"{1}\".",
                                destFilenameForCommonFiles64, e.Message);
                            fiDestinationMsiForCommonFiles64 = null;
                        }

                        // The 64-bit copy only refreshes a package that already exists there; it
                        // never creates a new one. A missing file, or a path that FileInfo
                        // rejects, just means no copy.
                        if ((fiDestinationMsiForCommonFiles64 == null) || !fiDestinationMsiForCommonFiles64.Exists)
                        {
                            Logger.Instance.LogTraceMessage(
                                "Destination file64 \"{0}\" does not exist. No copy required.",
                                destFilenameForCommonFiles64);
                        }
                        else
                        {
                            string destProductCodeForCF64;
                            string destVersionCF64Str;
                            MsiVersion destVersionCF64;

                            try
                            {
                                destProductCodeForCF64 =
                                    GetMsiProductCodeProperty(fiDestinationMsiForCommonFiles64.FullName);
                                destVersionCF64Str =
                                    GetMsiProductVersionProperty(fiDestinationMsiForCommonFiles64.FullName);
                                destVersionCF64 = new MsiVersion(destVersionCF64Str);
                            }
                            catch (Exception e)
                            {
                                strMessage = string.Format(
                                    "Can't get product code and/or version from destination file64 \"{0}\". Exception: \"{1}\".",
                                    fiDestinationMsiForCommonFiles64.FullName, e.Message);
                                Logger.Instance.LogErrorMessage(strMessage);
                                throw new MSIHelperException(strMessage);
                            }

                            if (sourceMsiProductCode.ToUpper() != destProductCodeForCF64.ToUpper())
                            {
                                strMessage = string.Format(
                                    "Source and destination product code are different! Source: \"{0}\", destination64: \"{1}\".",
                                    sourceMsiProductCode, destProductCodeForCF64);
                                Logger.Instance.LogErrorMessage(strMessage);
                                throw new MSIHelperException(strMessage);
                            }

                            if (sourceMsiVersion > destVersionCF64)
                            {
                                Logger.Instance.LogTraceMessage(
                                    "Source version greater than destination file64 version. Copy requested.");
                                copyToCommonFiles64Required = true;
                            }
                            else
                            {
                                Logger.Instance.LogTraceMessage(
                                    "Source version not greater than destination file64 version. No copy required.");
                            }
                        }
                    }
                }
            }

            // for decisions whether to launch modify/repair vs inatall, or uninstall+install do
            // identify current installation version


            string productIstalledVersionStr;
            // A default MsiVersion stands for "not installed"; the null string, not this value, is
            // what later branches test.
            MsiVersion productInstalledVersion;
            try
            {
                productIstalledVersionStr = GetInstalledProductVersion(sourceMsiProductCode);
                if (productIstalledVersionStr != null)
                {
                    productInstalledVersion = new MsiVersion(productIstalledVersionStr);
                }
                else
                {
                    productInstalledVersion = new MsiVersion();
                }
            }
            catch (Exception e)
            {
                string errMsg = "Can't get installed version of product \"" + sourceMsiProductCode + "\". Exception: \"" + e.Message + "\".";
                Logger.Instance.LogErrorMessage(errMsg);
                throw new MSIHelperException(errMsg);
            }



            // An older installed version is uninstalled before the newer package is copied and
            // installed. An uninstall failure is not an error here: MyUninstallMsiFile only
            // reports 1 for a required reboot, and everything else yields 0.
            if ((productIstalledVersionStr != null) && (sourceMsiVersion > productInstalledVersion))
            {
                Logger.Instance.LogTraceMessage(
                    "Product \"{0}\" already installed in version \"{1}\" and the new version \"{2}\" is higher. First uninstalling existing version.",
                    sourceMsiProductCode, productInstalledVersion, sourceMsiVersion);
                if (killProcesses != null)
                    RunningPrograms.KillProceses(killProcesses);

                int uninstallResult = MyUninstallMsiFile(sourceMsiProductCode);
                if (uninstallResult == 1)
                    rebootRequired = true;

                Logger.Instance.LogTraceMessage("Old version of Product \"{0}\" uninstalled.", sourceMsiProductCode);
            }

            // copying commands depending on copy decisions from above

            if (copyRequired)
            {
                try
                {
                    fiDestinationMsi = CopyMSIFile(fiSourceMsi, destinationDirName);
                }
                catch (Exception e)
                {
                    string errMsg = "Could not copy MSI file \"" + fiSourceMsi.FullName + "\" to directory \"" + destinationDirName + "\". Exception: \"" + e.Message + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }

                if (fiDestinationMsi == null)
                {
                    string errMsg = "Could not copy MSI file \"" + fiSourceMsi.FullName + "\" to directory \"" + destinationDirName + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }

                bool copyAddFilesRes = Filesystem.SimpleCopyAdditionalFiles(additionalFilesToCopy, sourceMsiDir, destinationDirName);
                if (!copyAddFilesRes)
                {
                    string errMsg = "Could not copy additional files to directory \"" + destinationDirName + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }
            }



            if (copyToCommonFiles64Required)
            {
                string targetDir64 = fiDestinationMsiForCommonFiles64.Directory.FullName;
                try
                {
                    fiDestinationMsiForCommonFiles64 = CopyMSIFile(fiSourceMsi, targetDir64);
                }
                catch (Exception e)
                {
                    string errMsg = "Could not copy MSI file64 \"" + fiSourceMsi.FullName + "\" to directory \"" + targetDir64 + "\". Exception: \"" + e.Message + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }

                if (fiDestinationMsiForCommonFiles64 == null)
                {
                    string errMsg = "Could not copy MSI file \"" + fiSourceMsi.FullName + "\" to directory \"" + targetDir64 + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }


                bool copyAddFilesRes = Filesystem.SimpleCopyAdditionalFiles(additionalFilesToCopy, sourceMsiDir, targetDir64);
                if (!copyAddFilesRes)
                {
                    string errMsg = "Could not copy additional files to directory \"" + targetDir64 + "\".";
                    Logger.Instance.LogErrorMessage(errMsg);
                    throw new MSIHelperException(errMsg);
                }
            }





            // final installation step, finally choose repair, uninstall+intall etc. before.


            if (productIstalledVersionStr == null)
            {
                Logger.Instance.LogTraceMessage("Product \"{0}\" is not installed. Installing from file \"{1}\"", sourceMsiProductCode, fiSourceMsiForInstall.FullName);
                // rebootOnModify only marks a reboot as required. It never changes which msiexec
                // command runs.
                if (rebootOnModify)
                {
                    rebootRequired = true;
                }
                int installationRes = MyInstallMsiFile(fiSourceMsiForInstall, sourceMsiProductCode);
                if (installationRes == 1)
                    rebootRequired = true;
                if (installationRes == 2)
                {
                    rebootRequired = true;
                    adminRebootRequired = true;
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("Product \"{0}\" already installed. Checking version info:", sourceMsiProductCode);
                Logger.Instance.LogTraceMessage("Msi file: \"{0}\", version: \"{1}\", installed version: \"{2}\".", fiSourceMsiForInstall.FullName, sourceMsiVersion, productIstalledVersionStr);
                // This condition is the same as the one that triggered the uninstall above, so the
                // upgrade path always runs uninstall first and then a fresh install with
                // retry-after-reboot enabled.
                if (sourceMsiVersion > productInstalledVersion)
                {
                    if (killProcesses != null)
                        RunningPrograms.KillProceses(killProcesses);
                    Logger.Instance.LogTraceMessage("Then install the new version from \"{0}\".", fiSourceMsiForInstall.FullName);


                    if (rebootOnModify)
                    {
                        rebootRequired = true;
                    }

                    int instalationRes = MyInstallMsiFile(fiSourceMsiForInstall, sourceMsiProductCode, true);
                    // true: always try again after reboot

                    if (instalationRes == 1)
                        rebootRequired = true;
                    if (instalationRes == 2)
                    {
                        rebootRequired = true;
                        adminRebootRequired = true;
                    }
                }
                else if (sourceMsiVersion == productInstalledVersion)
                {
                    Logger.Instance.LogTraceMessage("Same version already installed.");
                    // An equal version is only touched when a repair is forced; without
                    // forceRepair nothing is installed and the result depends only on the earlier
                    // uninstall and copy steps.
                    if (forceRepair)
                    {
                        if (killProcesses != null)
                            RunningPrograms.KillProceses(killProcesses);


                        if (rebootOnModify)
                        {
                            rebootRequired = true;
                        }

                        Logger.Instance.LogTraceMessage("Repair of product in \"{0}\" requested.", fiSourceMsiForInstall.FullName);
                        bool rr;
                        bool adminRr;
                        RepairMsiFile(fiSourceMsiForInstall.FullName, out rr, out adminRr);
                        rebootRequired |= rr;
                        adminRebootRequired |= adminRr;
                    }
                }
                else
                {
                    Logger.Instance.LogTraceMessage("Newer version is already installed.");
                }
            }


            // The admin reboot takes precedence over a plain reboot: the checks run in this order,
            // so 2 overrides 1.
            int ret = 0;
            if (rebootRequired == true)
                ret = 1;
            if (adminRebootRequired == true)
                ret = 2;

            return ret;
        }




        /// <summary>
        /// Repair a product installed by a Windows installer file using Msiexec.exe
        /// 
        /// Attention: THe method does never obfuscate the installation log file as it would at regular installs!
        /// </summary>
        /// <param name="filename">Specifies the msi file for which the repair is to be done. (If not installed, the method will install the product from the file.)</param>
        /// <param name="rebootRequired">Is set to true if the repair installation succeeded but indicated that a reboot is necessary.</param>
        /// <param name="adminRebootRequired">Is set to true if the repair installation failed. Repair will also be attempted after reboot - but this is only possible with admin rights.</param>
        /// <param name="extraArguments">A list of arguments passed on to msiexec.</param>
        /// <returns>0 if repair was successful, -100 if repair failed and a retry is scheduled after reboot.</returns>
        /// <exception cref="MSIHelperException">If anything went wrong in the method itself or in the processing underlaying MSI code.</exception>
        public static int RepairMsiFile(string filename, out bool rebootRequired, out bool adminRebootRequired, string extraArguments = "")
        {
            rebootRequired = false;
            adminRebootRequired = false;

            int ret = 0;
            string message = string.Empty;

            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
            {
                message = "File does not exist: " + filename;
                throw new MSIHelperException(message);
            }

            string productCode = GetMsiProductCodeProperty(fi.FullName);
            string productID = productCode;
            productID = productID.Replace("{", null);
            productID = productID.Replace("}", null);

            string msiexec = Path.Combine(Environment.SystemDirectory, "msiexec.exe");

            //                               among others: -->C:\ProgramData<--        provide compatibility for XP
            string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec", productID);

            DirectoryInfo tempInfo = new DirectoryInfo(tempDir);
            if (!tempInfo.Exists)
            {
                tempInfo.Create();
            }

            DateTime date = System.DateTime.Now;
            string datestr = string.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);

            string logname = "torneTecInstaller_" + datestr + ".log";

            FileInfo fiLog = new FileInfo(Path.Combine(tempDir, logname));

            string absLogFilePath = fiLog.FullName;
            // msiexec takes a path containing whitespace as separate arguments, so the path is
            // quoted here. A path without whitespace is passed as it is.
            if (Regex.IsMatch(absLogFilePath, @"\s"))
            {
                absLogFilePath = "\"" + absLogFilePath + "\"";
            }


            // get version of product
            string installedVersion;
            try
            {
                installedVersion = GetInstalledProductVersion(productCode);
            }
            catch (Exception e)
            {
                string errMsg = "Could not get installed version of product \"" + productID + "\". Exception: \"" + e.Message + "\".";
                Logger.Instance.LogErrorMessage(errMsg);
                throw new MSIHelperException(errMsg);
            }

            if (installedVersion == null)
            {
                Logger.Instance.LogTraceMessage("Could not repair {0} - it is not installed.", fi.FullName);
                Logger.Instance.LogTraceMessage("Thus it will be installed now.");
                // When the product is missing, the repair falls back to an install with
                // retry-after-reboot. Here the braces are already stripped from the product code,
                // which only affects the log directory name.
                int instRes = MyInstallMsiFile(fi, productID, true);
                if (instRes == 1)
                    rebootRequired = true;
                if (instRes == 2)
                {
                    rebootRequired = true;
                    adminRebootRequired = true;
                }
            }
            else
            {
                // adapt path name to msiexec syntax
                string absMsiFilePath = fi.FullName;
                if (Regex.IsMatch(absMsiFilePath, @"\s"))
                    absMsiFilePath = "\"" + absMsiFilePath + "\"";

                // /feumsv forces a reinstall of files, per-user and per-machine registry data, and
                // shortcuts, and recaches the package from the given file. /norestart leaves the
                // reboot decision to the caller, through rebootRequired.
                string msiargs = "/feumsv " + absMsiFilePath + " /quiet /norestart /l*vx " + absLogFilePath + " ALLUSERS=1";
                if (!extraArguments.Equals(string.Empty))
                {
                    msiargs = msiargs + " " + extraArguments;
                }
                Logger.Instance.LogTraceMessage("Executing {0}.", msiexec);
                Logger.Instance.LogTraceMessage("Arguments: {0}", msiargs);
                try
                {
                    Logger.Instance.LogTraceMessage("Start repairing msi file");
                    Process comp = new Process();
                    comp.StartInfo = new ProcessStartInfo();
                    comp.StartInfo.Arguments = msiargs;
                    comp.StartInfo.FileName = msiexec;
                    comp.Start();
                    comp.WaitForExit();
                    int result = comp.ExitCode;
                    switch (result)
                    {
                        case 0:
                            Logger.Instance.LogInfoMessage("Repair succeeded.");
                            break;
                        // 3010 is the Windows Installer code for success with a required reboot,
                        // so it counts as success rather than failure.
                        case 3010: // Status message  in rebootMessages
                            Logger.Instance.LogInfoMessage("Repair succeeded. MSI indicates that a reboot is necessary.");
                            rebootRequired = true;
                            break;
                        // Any other exit code schedules the same repair as a RunOnce command and
                        // reports -100. Writing that entry needs admin rights, so an admin reboot
                        // is flagged as well.
                        default:
                            ret = -100;
                            message = string.Format("Error repairing msi file - error code {0}", comp.ExitCode);
                            Logger.Instance.LogWarningMessage(message);
                            Logger.Instance.LogInfoMessage("Schedule another repair attempt after the next reboot.");

                            string newTempLogFilename = CreateMSILogfileName(productCode);
                            // The log name comes from CreateMSILogfileName, which may already have
                            // added quotes; only the prefix is renamed, so the reboot-retry logs
                            // can be told apart.
                            newTempLogFilename = newTempLogFilename.Replace("torneTecInstaller", "torneTecRepair_Reboot");


                            string runCommand = "\"" + msiexec + "\" /feumsv " + absMsiFilePath + " /quiet /norestart /l*vx " + newTempLogFilename + " ALLUSERS=1";

                            // The static counter gives each RunOnce value in this process its own
                            // name, so several failed packages do not overwrite one another's
                            // retry entry. The counter is not synchronised between threads.
                            var valName = "torneTecRepairAfterReboot" + numRunOnceValuesCreated.ToString();
                            numRunOnceValuesCreated++;

                            Logger.Instance.LogInfoMessage(@"Create RunOnce key. Name: ""{0}"", Value: ""{1}"".", valName, runCommand);
                            RunOnce.RunOnce.MakeOneRunceEntry(valName, runCommand);

                            Logger.Instance.LogInfoMessage("Repair failed. Retry afer reboot. Admin reboot requiered!");

                            rebootRequired = true;
                            adminRebootRequired = true;
                            break;
                    }
                    Logger.Instance.LogTraceMessage("Closing process.");

                    comp.Close();
                }
                catch (InvalidOperationException e)
                {
                    Logger.Instance.LogTraceMessage(e.Message);
                }
                catch (Win32Exception e)
                {
                    throw new MSIHelperException(e.Message);
                }
                catch (ArgumentNullException e)
                {
                    throw new MSIHelperException(e.Message);
                }
            }

            return ret;
        }

        /// <summary>
        /// Releases an automation object now when it is a real COM object; others are left to the collector.
        /// </summary>
        private static void ReleaseComObject(object o)
        {
            if (Marshal.IsComObject(o))
            {
                Marshal.FinalReleaseComObject(o);
            }
        }

        /// <summary>
        /// Reads a property from an Windows installer package.
        /// </summary>
        /// <param name="msiFile">The msi file from which the property should be read.</param>
        /// <param name="property">The name of the property which should be read.</param>
        /// <returns>The value of the property or string.Empty in case of an error.</returns>
        public static string GetMsiProperty(string msiFile, string property)
        {
            string returnValue = string.Empty;
            string logstring = string.Empty;

            // Uses the Windows Installer automation object by ProgID late binding, so no interop
            // assembly version is pinned.
            Object installObj = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
            WindowsInstaller.Installer installInterface = installObj as WindowsInstaller.Installer;

            WindowsInstaller.Database db = installInterface.OpenDatabase(msiFile,
                (Object)0 /* msiOpenDatabaseModeReadOnly*/) as WindowsInstaller.Database;

            string query = "SELECT Value FROM Property WHERE Property=?";
            logstring = string.Format("SQL Query: {0}", query);
            Logger.Instance.LogTraceMessage(logstring);

            WindowsInstaller.View view = (WindowsInstaller.View)db.OpenView(query);

            // The property name is bound as a query parameter instead of being spliced into the
            // SQL, so names containing quotes do not break the query.
            WindowsInstaller.Record queryParams = installInterface.CreateRecord(1);
            queryParams[1] = property;
            view.Execute(queryParams);
            WindowsInstaller.Record record = view.Fetch();
            if (record != null)
            {
                returnValue = record[1];
                logstring = string.Format("Query returned {0}", returnValue);
                Logger.Instance.LogTraceMessage(logstring);
                ReleaseComObject(record);
            }
            else
            {
                logstring = string.Format("Property {0} does not exist in msi file {1}", property, msiFile);
                Logger.Instance.LogErrorMessage(logstring);
            }
            // COM objects are released explicitly so that the package's file handle closes now,
            // not at some later garbage collection. Otherwise a later copy or overwrite of the
            // same file could fail.
            view.Close();

            ReleaseComObject(queryParams);
            ReleaseComObject(view);
            ReleaseComObject(db);

            return returnValue;
        }

        /// <summary>
        /// Get the product code of a Windows installer file.
        /// </summary>
        /// <param name="msiFile"></param>
        /// <returns>The product code property of the msi package. Is string.Empty in case of an error.</returns>
        public static string GetMsiProductCodeProperty(string msiFile)
        {
            Object installObj = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
            WindowsInstaller.Installer installInterface = installObj as WindowsInstaller.Installer;

            string returnValue = string.Empty;

            WindowsInstaller.Database db = installInterface.OpenDatabase(msiFile,
                (Object)0 /* msiOpenDatabaseModeReadOnly*/) as WindowsInstaller.Database;

            string query = "SELECT * FROM Property WHERE Property='ProductCode'";
            string logstring = string.Format("SQL Query: {0}", query);
            Logger.Instance.LogTraceMessage(logstring);


            WindowsInstaller.View view = (WindowsInstaller.View)db.OpenView(query);

            view.Execute(null);
            WindowsInstaller.Record record = view.Fetch();
            if (record != null)
            {
                // "SELECT *" on the Property table returns (Property, Value), so field 2 holds the
                // value. A missing property yields an empty string instead of an exception, which
                // callers must handle.
                returnValue = record[2];
                logstring = string.Format("Query returned {0}", returnValue);
                Logger.Instance.LogTraceMessage(logstring);
                ReleaseComObject(record);
            }
            else
            {
                logstring = string.Format("Property ProductCode does not exist in msi file {0}", msiFile);
                Logger.Instance.LogErrorMessage(logstring);
            }
            view.Close();

            ReleaseComObject(view);
            ReleaseComObject(db);

            return returnValue;
        }

        /// <summary>
        /// Get the product version of a Windows installer file. Reads the property "ProductVersion" of an msi file.
        /// </summary>
        /// <param name="msiFile">The msi file from which the product version property should be read.</param>
        /// <returns>The product version property of the msi package or string.Empty in case of an error.</returns>
        public static string GetMsiProductVersionProperty(string msiFile)
        {
            Object installObj = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
            WindowsInstaller.Installer installInterface = installObj as WindowsInstaller.Installer;

            string returnValue = string.Empty;

            WindowsInstaller.Database db = installInterface.OpenDatabase(msiFile,
                (Object)0 /* msiOpenDatabaseModeReadOnly*/) as WindowsInstaller.Database;

            string query = "SELECT * FROM Property WHERE Property='ProductVersion'";
            string logstring = string.Format("SQL Query: {0}", query);
            Logger.Instance.LogTraceMessage(logstring);


            WindowsInstaller.View view = (WindowsInstaller.View)db.OpenView(query);

            view.Execute(null);
            WindowsInstaller.Record record = view.Fetch();
            if (record != null)
            {
                // Same column layout as the ProductCode query: field 2 is the Value. An empty
                // result makes the MsiVersion construction in the caller fail.
                returnValue = record[2];
                logstring = string.Format("Query returned {0}", returnValue);
                Logger.Instance.LogTraceMessage(logstring);
                ReleaseComObject(record);
            }
            else
            {
                logstring = string.Format("Property ProductVersion does not exist in msi file {0}", msiFile);
                Logger.Instance.LogErrorMessage(logstring);
            }
            view.Close();

            ReleaseComObject(view);
            ReleaseComObject(db);

            return returnValue;
        }

        /// <summary>
        /// Silent installation of a msi file by calling msiexec.exe /q /i 
        /// </summary>
        /// <param name="fimsi">The msi file that should be installed.</param>
        /// <param name="prodcode">The product code which is contained in the msi file.</param>
        /// <returns>0 if successful, 1 if successful and reboot required (Status message 3010), 2 if unsuccessful but retry is scheduled after reboot.</returns>
        private static int MyInstallMsiFile(FileInfo fimsi, string prodcode)
        {
            return MyInstallMsiFile(fimsi, prodcode, false);
        }

        /// <summary>
        /// Silent installation of a msi file by calling msiexec.exe /q /i 
        /// </summary>
        /// <param name="fimsi">The msi file that should be installed.</param>
        /// <param name="prodcode">The product code which is contained in the msi file.</param>
        /// <param name="retryAfterReboot"></param>
        /// <param name="extraArguments"></param>
        /// <returns>0 if successful, 1 if successful and reboot required (Status message 3010), 2 if unsuccessful but retry is scheduled after reboot.</returns>
        public static int MyInstallMsiFile(FileInfo fimsi, string prodcode, bool retryAfterReboot, string extraArguments = "")
        {
            bool rebootRequired = false;
            bool adminRebootRequired = false;
            Logger.Instance.LogTraceMessage("Entering MyInstallMsiFile");
            string message = string.Empty;

            // Maybe replace it by environment variable 
            string msiexec = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            FileInfo fi = new FileInfo(msiexec);
            if (!fi.Exists)
            {
                message = string.Format("Cannot find file {0}", msiexec);
                throw new MSIHelperException(message);
            }
            message = string.Format("Executing {0}", msiexec);
            Logger.Instance.LogTraceMessage(message);

            string logname = CreateMSILogfileName(prodcode);

            // adapt path name to msiexec syntax
            string absMsiFilePath = fimsi.FullName;
            if (Regex.IsMatch(absMsiFilePath, @"\s"))
            {
                absMsiFilePath = "\"" + absMsiFilePath + "\"";
            }

            // /l*v writes a verbose log. The log name may arrive quoted from CreateMSILogfileName,
            // so it is not quoted again here.
            string msiargs = "/i " + absMsiFilePath + " /quiet /norestart /l*v " + logname + " ALLUSERS=1";

            if (!extraArguments.Equals(string.Empty))
            {
                msiargs = msiargs + " " + extraArguments;
            }

            message = string.Format("Arguments to msiexec: {0}", msiargs);
            Logger.Instance.LogTraceMessage(message);

            try
            {
                Logger.Instance.LogTraceMessage("Start installing msi file");

                Process comp = new Process();
                comp.StartInfo = new ProcessStartInfo();

                comp.StartInfo.Arguments = msiargs;
                comp.StartInfo.FileName = msiexec;

                comp.Start();
                comp.WaitForExit();
                int result = comp.ExitCode;


                Logger.Instance.LogTraceMessage("Msiexec returned result: {0} (0x{0:x8}", result);

                switch (result)
                {
                    case 0:
                        Logger.Instance.LogInfoMessage("Installation succeeded.");
                        break;
                    case 3010: // Status message  in rebootMessages
                        Logger.Instance.LogInfoMessage("Installation succeeded. MSI indicates that a reboot is necessary.");
                        rebootRequired = true;
                        break;
                    default:
                        message = string.Format("Could not install the msi file. Reason: Error code {0}", comp.ExitCode);
                        Logger.Instance.LogWarningMessage(message);

                        // Without retryAfterReboot, a failed install throws an MSIHelperException,
                        // so callers that pass false can tell failure from success.
                        if (!retryAfterReboot)
                        {
                            throw new MSIHelperException(message);
                        }
                        if (retryAfterReboot)
                        {
                            Logger.Instance.LogInfoMessage("Schedule another installation attempt after the next reboot.");

                            string newTempLogFilename = CreateMSILogfileName(prodcode);
                            newTempLogFilename = newTempLogFilename.Replace("torneTecInstaller", "torneTecInstall_Reboot");

                            // The reboot-retry command quotes the log path itself, on top of any
                            // quotes CreateMSILogfileName may have added.
                            string runCommand = "\"" + msiexec + "\" /i " + absMsiFilePath + " /quiet /norestart /l*v " + "\"" + newTempLogFilename + "\"" + " ALLUSERS=1";

                            var valName = "torneTecInstallAfterReboot" + numRunOnceValuesCreated.ToString();
                            numRunOnceValuesCreated++;

                            Logger.Instance.LogInfoMessage(@"Create RunOnce key. Name: ""{0}"", Value: ""{1}"".", valName, runCommand);
                            RunOnce.RunOnce.MakeOneRunceEntry(valName, runCommand);
                            Logger.Instance.LogInfoMessage("Installation unsucceeded. Retry afer reboot. Admin reboot requiered!");

                            rebootRequired = true;
                            adminRebootRequired = true;
                        }


                        break;
                }

                Logger.Instance.LogTraceMessage("Closing process.");

                comp.Close();
            }
            catch (InvalidOperationException e)
            {
                Logger.Instance.LogTraceMessage(e.Message);
            }
            catch (Win32Exception e)
            {
                throw new MSIHelperException(e.Message);
            }
            catch (ArgumentNullException e)
            {
                throw new MSIHelperException(e.Message);
            }

            int ret = 0;
            if (rebootRequired == true)
                ret = 1;
            if (adminRebootRequired == true)
                ret = 2;

            return ret;
        }

        /// <summary>
        /// Create a file name for a msi logfile in the ProgramData\torneTec\(productcode) directory.
        /// </summary>
        /// <param name="productCode">The productCode to identify the log directory.</param>
        /// <returns>An absolute logfile name</returns>
        public static string CreateMSILogfileName(string productCode)
        {
            //           strip        from         at start and at end: {and}   --> required for msiexec as logging fails otherwise. As of Version 1.0 of the Installer we had this implemented, but it was overridden in some methods og MSIHelper.
            char[] paddingCharacters = { '{', '}' };
            // Braces are stripped only at the ends, so "{ABC}" becomes "ABC" and forms the
            // per-product log folder name.
            string productId = productCode.Trim(paddingCharacters);

            // among others: C:\ProgramData
            string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec", productId);

            // The timestamp goes down to hundredths of a second, so calls in quick succession get
            // distinct log names unless they fall in the same 10 ms.
            string datestr = string.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);

            string logname = "torneTecInstaller_" + datestr + ".log";

            DirectoryInfo tempInfo = new DirectoryInfo(tempDir);
            if (!tempInfo.Exists)
            {
                tempInfo.Create();
                Logger.Instance.LogTraceMessage("Created log directory.");
            }

            string abslogname = Path.Combine(tempInfo.FullName, logname);
            // The returned name may be wrapped in quotes, so it is ready for an msiexec command
            // line but not for direct use as a file path.
            if (Regex.IsMatch(abslogname, @"\s"))
            {
                abslogname = "\"" + abslogname + "\"";
            }
            Logger.Instance.LogTraceMessage("Log file name: {0}", abslogname);
            return abslogname;
        }

        /// <summary>
        /// Copy a msi file to a directory.
        /// </summary>
        /// <param name="msiFile">The msi file that should be copied.</param>
        /// <param name="destinationDirName">The destination directory including path information (e.g. the Installer installation directory).</param>
        /// <returns>A file info object pointing to the new location of the msi file (if the copy operation was successful) else null (if the file already exists).</returns>
        public static FileInfo CopyMSIFile(FileInfo msiFile, string destinationDirName)
        {
            string message;

            if (msiFile == null)
            {
                message = string.Format("Parameter msiFile must not be null.");
                Logger.Instance.LogFatalMessage(message);
                throw new System.ArgumentNullException("msiFile", message);
            }

            if (!msiFile.Exists)
            {
                message = string.Format("The source file \"{0}\" does not exist.", msiFile);
                Logger.Instance.LogFatalMessage(message);
                // A missing source file also throws ArgumentNullException, the same type as a null
                // argument, so callers cannot tell the two apart by type.
                throw new System.ArgumentNullException("msiFile", message);
            }

            if (string.IsNullOrEmpty(destinationDirName))
            {
                message = string.Format("Parameter destinationDirName must not be empty.");
                Logger.Instance.LogErrorMessage(message);
                throw new System.ArgumentException(message, "destinationDirName");
            }

            Logger.Instance.LogTraceMessage("Entering CopyMSIFile \"{0}\" to \"{1}\".", msiFile.FullName, destinationDirName);

            DirectoryInfo di;
            try
            {
                di = new System.IO.DirectoryInfo(destinationDirName);
            }
            catch (Exception e)
            {
                message = string.Format("Could not get directory info for \"{0}\". Exception: \"{1}\".", destinationDirName, e.Message);
                Logger.Instance.LogErrorMessage(message);
                throw new MSIHelperException(message);
            }

            if (!di.Exists)
            {
                try
                {
                    di.Create();
                    // Refresh is needed because DirectoryInfo caches Exists; without it, the check
                    // below would still see the directory as missing.
                    di.Refresh();
                }
                catch (Exception e)
                {
                    message = string.Format("Create directory \"{0}\" failed. Exception: \"{1}\".", destinationDirName, e.Message);
                    Logger.Instance.LogErrorMessage(message);
                    throw new MSIHelperException(message);
                }

                if (!di.Exists)
                {
                    message = string.Format("Could not copy \"{0}\". Can't create target directory \"{1}\".", msiFile.FullName, destinationDirName);
                    Logger.Instance.LogErrorMessage(message);
                    throw new MSIHelperException(message);
                }
                else
                {
                    Logger.Instance.LogInfoMessage("Created directory {0}.", di.FullName);
                }
            }

            string destFile = Filesystem.EndWithPathSeperator(di.FullName) + msiFile.Name;

            try
            {
                Logger.Instance.LogTraceMessage("Destination file: {0}", destFile);

                // Have to get target fileinfo again to get the attributes readtime info and so on.

                FileInfo destFi;
                try
                {
                    destFi = new FileInfo(destFile);
                }
                catch (Exception e)
                {
                    message = string.Format("Could not get file info for destination file \"{0}\". Exception: \"{1}\".", destFile, e.Message);
                    Logger.Instance.LogErrorMessage(message);
                    throw new MSIHelperException(message);
                }

                // A false result from the copy helper becomes null rather than an exception, so
                // every caller must test for null.
                bool copyRes = Filesystem.SimpleCopyAndOverwriteFile(ref msiFile, ref destFi);
                if (!copyRes)
                    return null;

                // Refresh reloads the cached attributes, so callers see the copied file's size and
                // times, not the state from before the copy.
                destFi.Refresh();
                return destFi;
            }
            catch (MSIHelperException)
            {
                throw;
            }
            catch (IOException e)
            {
                Logger.Instance.LogErrorMessage("Copy of file \"{0}\" to \"{1}\" failed. IOException: \"{2}\".", msiFile.FullName, destFile, e.Message);
                throw new MSIHelperException(e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.Instance.LogErrorMessage("Copy of file \"{0}\" to \"{1}\" failed. UnauthorizedAccessException: \"{2}\".", msiFile.FullName, destFile, e.Message);
                throw new MSIHelperException(e.Message);
            }
            catch (SecurityException e)
            {
                Logger.Instance.LogErrorMessage("Copy of file \"{0}\" to \"{1}\" failed. SecurityException: \"{2}\".", msiFile.FullName, destFile, e.Message);
                throw new MSIHelperException(e.Message);
            }
        }



        /// <summary>
        /// Silent uninstallation of a msi file by calling msiexec.exe /q /x 
        /// </summary>
        /// <param name="productCode">The product code which should be uninstalled.</param>
        /// <returns>1 if successful and reboot required (Status message 3010), otherwise 0.</returns>
        public static int MyUninstallMsiFile(string productCode)
        {
            bool rebootRequired = false;

            Logger.Instance.LogTraceMessage("Entering MyUninstallMsiFile");
            string logname;
            logname = CreateMSILogfileName(productCode);

            ProcessStartInfo proStartInfo = new ProcessStartInfo();
            // Like install and repair, this uses msiexec.exe from the system directory.
            proStartInfo.FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            // The product code is passed with its braces, as msiexec /x expects. Only the log
            // folder name has them stripped.
            string msiargs = "/x " + productCode + " /quiet /norestart /l*v " + logname;
            proStartInfo.Arguments = msiargs;
            string message = "uninstall arguments " + msiargs;
            Logger.Instance.LogTraceMessage(message);

            try
            {
                Process comp = Process.Start(proStartInfo);
                comp.WaitForExit();
                switch (comp.ExitCode)
                {
                    case 0:
                        Logger.Instance.LogInfoMessage("Uninstall succeeded.");
                        break;
                    case 3010: // Status message  in rebootMessages
                        Logger.Instance.LogInfoMessage("Uninstall succeeded. MSI indicates that a reboot is necessary.");
                        rebootRequired = true;
                        break;
                    // A failed uninstall is only logged; the return value stays 0, so the
                    // following install still runs on top of the old version.
                    default:
                        message = string.Format("Error uninstalling file - error code {0}", comp.ExitCode);
                        Logger.Instance.LogErrorMessage(message);
                        break;
                }

                Logger.Instance.LogTraceMessage("Closing process.");

                comp.Close();
            }
            catch (InvalidOperationException e)
            {
                Logger.Instance.LogTraceMessage(e.Message);
            }

            return rebootRequired == true ? 1 : 0;
        }

        /// <summary>
        /// Get the MSI version property of a product identified by its productcode.
        /// </summary>
        /// <param name="productCode">The product code of the product identified whose version is queried.</param>
        /// <returns>The MSI version string of the product if the product is installed, null if it isn't installed, throws an exception if an error occurres.</returns>
        public static string GetInstalledProductVersion(string productCode)
        {
            if (productCode == null)
            {
                Logger.Instance.LogErrorMessage("productCode is null!");
                throw new MSIHelperException("productCode is null.");
            }

            string result;
            uint callRet = MsInstallerComInterop.MsiGetProductInfo(productCode, MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out result);

            // ERROR_UNKNOWN_PRODUCT is the normal "not installed" answer and maps to null. Every
            // other non-success code throws.
            if (callRet == MsInstallerComInterop.ERROR_UNKNOWN_PRODUCT) // product not installed
            {
                Logger.Instance.LogTraceMessage("The product \"{0}\" is not installed.", productCode);
                return null;
            }
            if (callRet != MsInstallerComInterop.ERROR_SUCCESS)
            {
                Logger.Instance.LogErrorMessage("Can't get MSI version of product \"{0}\". Error \"{1}\".", productCode, callRet);
                throw new MSIHelperException(string.Format("Can't get MSI version of product \"{0}\". Error \"{1}\".", productCode, callRet));
            }

            // An installed product with an empty version string is treated as an error, not as
            // "not installed".
            if (string.IsNullOrEmpty(result))
            {
                Logger.Instance.LogErrorMessage("The MSI version of product \"{0}\" is null or empty.", productCode);
                throw new MSIHelperException(string.Format("The MSI version of product \"{0}\" is null or empty.", productCode));
            }

            return result;
        }



        /// <summary>
        /// Provides a copy&amp;install functionality for msi files. If the target msi file exists but the source file contains a greater version, the target
        /// will be overridden. The installation is performed based on product code, hence this method can be used for "normal" installations and
        /// patches (Opatch) - this depends on the msi-file. 
        /// </summary>
        /// <param name="msiFile">The msi file that is to be installed.</param>
        /// <param name="copyTargetDir">The directory that the msi file should be coppied to.</param>
        /// <param name="msiFileProductcode">The product code of the msi file to be installed.</param>
        /// <returns>0 if successful, 1 if successful and reboot required (Status message 3010).</returns>
        private int CopyAndInstallMsiFile(ref FileInfo msiFile, string copyTargetDir, string msiFileProductcode)
        {
            Logger.Instance.LogTraceMessage("MSI file \"{0}\" should be installed from \"{1}\".", msiFile.FullName, copyTargetDir);

            FileInfo destFi;
            try
            {
                destFi = CopyMSIFile(msiFile, copyTargetDir);
            }
            catch (Exception e)
            {
                string errMsg = "Error copying MSI file \"" + msiFile.FullName + "\". Exception: \"" + e.Message + "\".";
                Logger.Instance.LogErrorMessage(errMsg);
                throw new MSIHelperException(errMsg);
            }
            if (destFi == null)
            {
                string errMsg = "Error copying MSI file \"" + msiFile.FullName + "\" to directory \"" + copyTargetDir + "\".";
                Logger.Instance.LogErrorMessage(errMsg);
                throw new MSIHelperException(errMsg);
            }

            Logger.Instance.LogTraceMessage("Installing product \"{0}\" from file \"{1}\"", msiFileProductcode, destFi);
            int ret = MyInstallMsiFile(destFi, msiFileProductcode);

            return ret;
        }

    }
} // end namespace
