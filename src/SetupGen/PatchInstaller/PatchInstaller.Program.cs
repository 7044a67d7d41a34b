namespace torneTec.SetupGen.PatchInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml;

    using Properties;

    using CommandLine;

    using Exceptions;

    using Helpers;

    using Helpers.Arp;

    using Logging;

    using UserInterface;

    using UserInterface.Forms;

    using Bootstrapper.UserInterface.Forms;

    using torneTecPatch;

    using Res = UserInterface.Forms.Properties.Resources;

    /// <summary>
    /// The start of the patch installer and the state shared by its parts.
    /// </summary>
    public static partial class PatchInstaller
    {
        /// <summary>
        /// Exit codes, those of Windows Installer.
        /// </summary>
        internal const int ExitSuccess = 0;
        internal const int ExitUserCancelled = 1602;
        internal const int ExitFailure = 1603;
        internal const int ExitRebootRequired = 3010;

        internal static bool MainResultError;
        internal static bool MainResultErrorReported;
        internal static bool MainResultRebootNeeded;
        internal static bool UserCancelledSetup;
        internal static bool CanClearUp;
        internal static bool DoInstall;

        /// <summary>
        /// The folder the patch data are extracted to.
        /// </summary>
        internal static DirectoryInfo TempExtractionDirectory;

        /// <summary>
        /// The MSI properties stored in the target product's ARP entry (value InstallProperties).
        /// </summary>
        internal static string PropertiesFromRegistry;

        internal static BackgroundWindow BackgroundWindow;

        /// <summary>
        /// The folder the logs are written to until the setup ends.
        /// </summary>
        private static readonly string TempLoggingDir = Path.Combine(Path.GetTempPath(), "torneTecInstallerUpdate");

        [STAThread]
        internal static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptions.HandleUnknownException;
            Directory.CreateDirectory(TempLoggingDir);
            Logger.Instance.Init(Logger.Modes.File, Path.Combine(TempLoggingDir, "torneTecInstaller.log"), "torneTec.SetupGen.PatchInstaller");
            Logger.Instance.LogInfoMessage(Resource.PatchInstaller_Main_Starting_torneTec_Setup);

            BackgroundWindow = new BackgroundWindow();

            if (!MsCmdLineArgs.ParseCommandLine(args, false))
            {
                return ExitFailure;
            }

            Dictionary<string, string> cmdParams = MsCmdLineArgs.CmdParams;
            MsCmdLineStates.Install = cmdParams[MsCmdLineArgs.CmdInstall];
            MsCmdLineStates.Uninstall = cmdParams[MsCmdLineArgs.CmdUnInstall];
            MsCmdLineStates.Version = cmdParams[MsCmdLineArgs.CmdVersion];
            MsCmdLineStates.Help = cmdParams[MsCmdLineArgs.CmdHelp] != MsCmdLineArgs.DefaultFalseString
                                   || cmdParams[MsCmdLineArgs.CmdHelpShort1] != MsCmdLineArgs.DefaultFalseString
                                   || cmdParams[MsCmdLineArgs.CmdHelpShort2] != MsCmdLineArgs.DefaultFalseString;
            MsCmdLineStates.Verbose = cmdParams[MsCmdLineArgs.CmdVerbose] != MsCmdLineArgs.DefaultFalseString;
            MsCmdLineStates.NoReboot = cmdParams[MsCmdLineArgs.CmdNoReboot] != MsCmdLineArgs.DefaultFalseString;
            MsCmdLineStates.NoGui = cmdParams[MsCmdLineArgs.CmdNoGui] != MsCmdLineArgs.DefaultFalseString;
            MsCmdLineStates.IgnorePendingReboot = cmdParams[MsCmdLineArgs.CmdIgnorePendingReboot] != MsCmdLineArgs.DefaultFalseString;

            // The usage has been shown by the parser.
            if (MsCmdLineStates.Help)
            {
                return ExitSuccess;
            }

            if (!MsCmdLineStates.VerifyCmdLine())
            {
                return ExitFailure;
            }

            string mainPatchGuid = MsCmdLineStates.Uninstall != null ? ManageUninstall() : ManageInstall();

            PatchArchive.LocalDeleteDirectoryRecursiveWrapper();
            if (MsCmdLineStates.Uninstall != null && CanClearUp)
            {
                DeleteLocalInstaller();
            }

            int exitCode = UserCancelledSetup ? ExitUserCancelled
                : MainResultError ? ExitFailure
                : MainResultRebootNeeded ? ExitRebootRequired
                : ExitSuccess;
            Logger.Instance.LogInfoMessage("torneTec Setup ends with exit code " + exitCode + ".");

            if (DoInstall && exitCode != ExitUserCancelled && !MainResultError && !MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(Res.FinishedPatch_Note_Text, Res.Finished_Note_Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            CopyLogsToLoggingDir(mainPatchGuid);
            return exitCode;
        }

        /// <summary>
        /// Gets the folder that keeps the setup logs of the patch: %ProgramData%\torneTec\&lt;patch&gt;\torneTecInstaller.
        /// </summary>
        internal static string GetLoggingDir(string mainPatchGuid)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec", mainPatchGuid, "torneTecInstaller");
        }

        private static void CopyLogsToLoggingDir(string mainPatchGuid)
        {
            try
            {
                string loggingDir = GetLoggingDir(mainPatchGuid);
                Directory.CreateDirectory(loggingDir);
                foreach (string logFile in Directory.GetFiles(TempLoggingDir, "*.log"))
                {
                    File.Copy(logFile, Path.Combine(loggingDir, Path.GetFileName(logFile)), true);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogWarningMessage("Could not copy the log files: \"" + e.Message + "\".");
            }
        }

        /// <summary>
        /// Deletes the local installer folder once no instance of its patch remains.
        /// </summary>
        private static void DeleteLocalInstaller()
        {
            try
            {
                Logger.Instance.LogTraceMessage("Deleting the local installer folder \"" + Application.StartupPath + "\".");
                Filesystem.DeleteDirectoryRecursive(new DirectoryInfo(Application.StartupPath));
            }
            catch (Exception e)
            {
                Logger.Instance.LogWarningMessage("Could not delete the local installer folder: \"" + e.Message + "\".");
            }
        }

        /// <summary>
        /// Logs the setup's current activity and shows it in the background window.
        /// </summary>
        internal static void SetProgressMessage(string message)
        {
            Logger.Instance.LogTraceMessage(message);
            BackgroundWindow?.SetActivityText(message);
        }

        /// <summary>
        /// Checks whether programs listed in the [Programs] section of programs.txt still run.
        /// </summary>
        /// <param name="programsFile">The programs.txt file, or an empty string when the patch has none.</param>
        /// <returns>true when the setup has to stop.</returns>
        internal static bool CheckRunningProgramsPatchInstaller(string programsFile)
        {
            if (string.IsNullOrEmpty(programsFile))
            {
                return false;
            }

            while (true)
            {
                IList<string> runningPrograms;
                RunningPrograms.CheckRunningPrograms(programsFile, "Programs", out runningPrograms);
                if (runningPrograms.Count == 0)
                {
                    return false;
                }

                string message = Res.Msg_CloseRunningPrograms + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, runningPrograms);
                Logger.Instance.LogWarningMessage(message);
                if (MsCmdLineStates.NoGui)
                {
                    return false;
                }

                DialogResult result = MessageBoxes.UniversalMessageBox(message, Res.Title_RunningPrograms, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                if (result == DialogResult.Abort)
                {
                    return true;
                }

                if (result == DialogResult.Ignore)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Shows the welcome page of the install or the uninstall.
        /// </summary>
        /// <returns>OK to go on, Cancel to stop the setup.</returns>
        internal static DialogResult ShowPatchInstallerWelcomeDialog()
        {
            var frmWelcome = new TornetecLastMinuteInfoDialog();
            frmWelcome.btnBack.Visible = false;
            frmWelcome.lblHeaderTitle.Text = Res.Title_TornetecPatch;
            frmWelcome.lblHeaderText.Text = DoInstall ? Res.ShowTornetecWelcomeDialog_lblWelcomeInstallText : Res.ShowTornetecWelcomeDialog_lblWelcomeRemoveText;
            frmWelcome.richTextBoxInfo.Text = BackgroundWindow.BackgroundLblText;
            DialogResult dlgResult = DialogResult.Cancel;
            bool showAgain = true;
            while (showAgain)
            {
                dlgResult = frmWelcome.ShowDialog(BackgroundWindow.BackgroundForm);

                showAgain = DialogResult.Cancel == dlgResult
                            && DialogResult.No == MessageBoxes.UniversalMessageBox(DoInstall ? Res.ConfirmInstallCancelPatch_Text : Res.ConfirmUninstallCancel_Text,
                                Res.ConfirmInstallCancel_Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            }

            return dlgResult;
        }

        /// <summary>
        /// Lets the user choose the installations to update.
        /// </summary>
        /// <returns>OK when chosen, Retry to go back, Cancel to stop the setup.</returns>
        internal static DialogResult ShowSelectProductInstancesToPatchDialog(PatchDescription patchDescription)
        {
            var frmSelect = new SelectProductInstancesToPatchDialog();
            frmSelect.Text = patchDescription.Arp.DisplayName;
            DialogResult dlgResult = DialogResult.Cancel;
            dlgResult = frmSelect.ShowDialog(BackgroundWindow.BackgroundForm);
            return dlgResult;
        }

        /// <summary>
        /// Configures the firewall for the updated installation. The patch description names no firewall rules,
        /// so there is nothing to configure.
        /// </summary>
        internal static bool ConfigureFirewallRules(PatchDescription patchDescription, TargetInstallation targetInstallation)
        {
            Logger.Instance.LogTraceMessage("No firewall rules to configure for \"" + targetInstallation.TargetArpEntry.InstallLocation + "\".");
            return true;
        }

        /// <summary>
        /// Deletes a file from the temporary folder, if it is there.
        /// </summary>
        internal static void DeleteFileFromTemp(string fileName)
        {
            string path = Path.Combine(Path.GetTempPath(), fileName);
            if (File.Exists(path))
            {
                Logger.Instance.LogTraceMessage("Deleting \"" + path + "\".");
                File.Delete(path);
            }
        }

        /// <summary>
        /// Reads an attribute of the root element of an XML file.
        /// </summary>
        /// <returns>The attribute's value, or an empty string when the file or the attribute is missing.</returns>
        internal static string GetAttributeInfoFromXml(string xmlPath, string attributeName)
        {
            if (!File.Exists(xmlPath))
            {
                Logger.Instance.LogWarningMessage("The file \"" + xmlPath + "\" does not exist.");
                return string.Empty;
            }

            var document = new XmlDocument();
            document.Load(xmlPath);
            return document.DocumentElement?.GetAttribute(attributeName) ?? string.Empty;
        }

        /// <summary>
        /// Removes the patch from the product.
        /// </summary>
        /// <returns>true when the patch is removed.</returns>
        internal static bool UninstallPatchFromProduct(ArpPatchEntry patchToDelete, ArpMainEntry mainProduct)
        {
            try
            {
                return Uninstall(patchToDelete, mainProduct);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Could not uninstall the update. Reason: \"" + ex.Message + "\".");
                Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(ex));
                return false;
            }
        }

        /// <summary>
        /// Reads the product's cached MSI package.
        /// </summary>
        internal static byte[] GetMsiBin(string cachedMsiPath)
        {
            return File.Exists(cachedMsiPath) ? File.ReadAllBytes(cachedMsiPath) : null;
        }

        /// <summary>
        /// Checks that the product's cached package is at hand when an MSI action on it begins (on); ending it (off) always succeeds.
        /// </summary>
        /// <returns>0 when done, 1 when the package to switch on is missing.</returns>
        internal static int SetIsActionRequiredEx(bool isActionRequired, byte[] msiBin)
        {
            return isActionRequired && msiBin == null ? 1 : 0;
        }
    }
}
