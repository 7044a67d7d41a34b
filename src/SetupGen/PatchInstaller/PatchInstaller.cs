/*
 * Runs one patch installation from start to end and returns a patch identifier on every exit path.
 * It first refuses to run under the merged installer's file name. It then extracts the patch into
 * a fresh temporary folder, reads its description and checks the SessionManager minimum version.
 * Next it gathers the compatible installed products, optionally narrowed by --install, and checks
 * for running programs. Targets are chosen either unattended or through a looping sequence of
 * dialogs, and after global resources are installed the patch and firewall rules are applied to
 * each selected target. The outcome is passed through static state shared with the rest of the
 * partial class, chiefly MainResultError, MainResultErrorReported, UserCancelledSetup,
 * TempExtractionDirectory and torneTecPatch.TargetInstallationsSets.
 */
namespace torneTec.SetupGen.PatchInstaller
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Properties;

    using Microsoft.Win32;

    using CommandLine;

    using Helpers;

    using Logging;

    using UserInterface;

    using torneTecPatch;

    public static partial class PatchInstaller
    {
        /// <summary>
        /// This function is main flow of execution
        /// </summary>
        internal static string ManageInstall()
        {
            // This is the value returned on every exit. It starts as the installer's internal name
            // and is replaced by the patch's MainPatchGuid only once the description has been
            // read, so every failure before that point returns the internal name instead.
            var mainPatchGuid = PatchInstallerInformation.CleanPatchInstallerInternalName;
            // This stays null until GetPatchDescriptionAndFiles succeeds. The second try block can
            // dereference it freely because every failure path in the first try block returns
            // before reaching it.
            PatchDescription patchDescription = null;

            // Only the file name of the executing assembly is compared, so the check below gives
            // the same result whichever folder the executable was started from.
            var assyName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            
            // The comparison ignores case, so any casing of this file name is refused. Both log
            // messages and the message box tell the user to run the downloaded patch file instead.
            if (assyName.Equals("MergedPatchInstaller.exe", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Instance.LogErrorMessage(string.Format(Resource.Install_use_downloaded_patch_to_install_update, assyName));
                Logger.Instance.LogErrorMessage(Resource.Use_the_DownloadedPatch_exe_file);

                // Every message box in this method is guarded by NoGui, so an unattended run never
                // waits on a dialog raised here. The same text always goes to the log first.
                if (!MsCmdLineStates.NoGui)
                {
                    // The box joins the two logged messages with a single space so the user sees
                    // both in one dialog.
                    MessageBoxes.UniversalMessageBox(string.Format(Resource.Install_use_downloaded_patch_to_install_update, assyName) + " " + Resource.Use_the_DownloadedPatch_exe_file, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }

                // Setting both flags marks the run as failed and records that the failure has
                // already been logged and shown.
                MainResultError = true;
                MainResultErrorReported = true;
                // Nothing has been extracted yet, so the caller receives the installer's internal
                // name rather than a patch GUID.
                return mainPatchGuid;
            }

            // MainResultError is set to true in advance, so every return before the final
            // assignment near the end leaves the run marked as failed. Only the branches that
            // explicitly set it to false escape this, and those are the dialog cancellations and
            // the empty selection.
            PatchInstaller.DoInstall = true;
            MainResultError = true;
            // This remains empty unless the Locks list contains a SessionManager entry. In either
            // case it is handed to SearchSessionManagerMinVersion as it stands.
            string sessionManagerMinVersion = string.Empty;

            // The first phase covers folder creation, reading the description and the
            // SessionManager check. Its catch block returns, so the second phase only ever runs
            // with a non-null patchDescription and an existing TempExtractionDirectory.
            try
            {
                // create an empty temporary folder (which is different from a uniqueTempDir) with only a workingflag file in it
                // it is needed for new PatchInstaller.Verbose log file
                // the new PatchInstaller.Verbose log file is needed from the next setup run on
                TempExtractionDirectory = Filesystem.CreateUniqueDirectory(null, @"dSPACEtemp", string.Empty);
                // A null result and a directory that does not exist are treated the same way,
                // because either leaves no place to extract to.
                if (TempExtractionDirectory == null || !TempExtractionDirectory.Exists)
                {
                    Logger.Instance.LogErrorMessage("Could not create the temporary folder.");
                    if (!MsCmdLineStates.NoGui)
                    {
                        MessageBoxes.UniversalMessageBox(UserInterface.Forms.Properties.Resources.TempDirectoryCreateError_Text, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }

                    MainResultError = true;
                    MainResultErrorReported = true;
                    return mainPatchGuid;
                }

                Logger.Instance.LogTraceMessage("Extracting the patch data to the new temporary folder \"" + TempExtractionDirectory.FullName + "\".");

                #region Scan-PatchDescription

                // Later steps look for programs.txt, readme.txt and readme.rtf in this folder.
                // They therefore depend on what this call places there.
                patchDescription = GetPatchDescriptionAndFiles(TempExtractionDirectory);
                if (patchDescription == null)
                {
                    // A null description ends the run in the same way as a failed folder creation:
                    // the error is logged, shown unless --nogui is set, and flagged as reported.
                    Logger.Instance.LogErrorMessage("Could not create the PatchDescription object.");
                    if (!MsCmdLineStates.NoGui)
                    {
                        MessageBoxes.UniversalMessageBox(UserInterface.Forms.Properties.Resources.PatchDataExtractionError_Text, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }

                    MainResultErrorReported = true;
                    MainResultError = true;
                    return mainPatchGuid;
                }

                // From this point the background window shows the patch's installation info name.
                // It is set again for each target inside the install loop.
                BackgroundWindow.SetBackgroundLblText(patchDescription.PatchVersion.InstallationInfoName);

                // log the logging information
                if (patchDescription.PatchCreatorVersion != null)
                {
                    // Only the first PatchCreatorVersion entry is logged, and only when the
                    // collection is non-null.
                    Logger.Instance.LogInfoMessage("--------- Start: torneTec Patch Creator Version information: --------");
                    Logger.Instance.LogInfoMessage("ExecutingVersion: " + patchDescription.PatchCreatorVersion[0].ExecutingVersion);
                    Logger.Instance.LogInfoMessage("DatabaseVersion: " + patchDescription.PatchCreatorVersion[0].DatabaseVersion);
                    Logger.Instance.LogInfoMessage("IspBinaryFileVersion: " + patchDescription.PatchCreatorVersion[0].IspBinaryFileVersion);
                    Logger.Instance.LogInfoMessage("---------- End: torneTec Patch Creator Version information ----------");
                }

                // look for 'SessionManager' in the locks list (because of UNIQUE restriction of "lock" - only one "lock",
                // also if there are more than 1 SM versions to update - MUST be only one entry in the "locks" list
                foreach (Level level in patchDescription.Locks)
                {
                    // Entries with a null or empty UniqueName are skipped before the comparison,
                    // which ignores case. The break means the first matching entry supplies the
                    // minimum version and any later SessionManager entries are ignored.
                    if (!string.IsNullOrEmpty(level.UniqueName) && level.UniqueName.Equals("SessionManager", StringComparison.OrdinalIgnoreCase))
                    {
                        sessionManagerMinVersion = level.Version;
                        break;
                    }
                }

                // modal MessageBox with messages - ok and cancel btn - "Cancel" - exit.setup/ "Update / ignore" -> start setup as normal
                // if MinVersion is greater than the installed version restart updated SetupExeName is returned
                if (!SearchSessionManagerMinVersion(sessionManagerMinVersion))
                {
                    // A false result is treated as a user cancellation. Unlike the dialog
                    // cancellations further down, MainResultError stays true here.
                    UserCancelledSetup = true;
                    MainResultError = true;
                    return mainPatchGuid;
                }

                #endregion

            }
            catch (Exception ex)
            {
                // This catch handles failures in the first phase only. Unlike the catch of the
                // second phase, it writes the message and the full stack trace to standard error
                // as well as to the log.
                MainResultError = true;
                MainResultErrorReported = true;
                Console.Error.WriteLine("Could not install the update. Reason: \"" + ex.Message + "\"");
                Logger.Instance.LogErrorMessage("Could not install the update. Reason: \"" + ex.Message + "\"");
                // The stack trace is built with Logger.GetFullStackTrace here, while the second
                // phase logs ex.StackTrace directly.
                Console.Error.WriteLine("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                if (!MsCmdLineStates.NoGui)
                {
                    MessageBoxes.UniversalMessageBox(ex.Message, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }

                // Perform cleanup operations
                try
                {
                    // ReSharper disable once PossibleNullReferenceException - see if opetration above
                    if (TempExtractionDirectory != null)
                    {
                        // In this catch block, cleanup only logs and updates the progress text;
                        // the temporary folder is left in place. This work is wrapped in its own
                        // try so an exception here cannot escape the catch block.
                        Logger.Instance.LogErrorMessage("Error updating all installed products!");
                        SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_Finishing);
                    }
                }
                catch (Exception cleanupException)
                {
                    Logger.Instance.LogTraceMessage("Ignoring errors during cleanup: \"" + cleanupException.Message + "\".");
                }

                // The description was never applied, so the caller receives the installer's
                // internal name.
                return mainPatchGuid;
            }

            try
            {
                // From here on, every return yields the patch's own MainPatchGuid instead of the
                // installer's internal name.
                mainPatchGuid = patchDescription.PatchVersion.MainPatchGuid;
                Logger.Instance.LogTraceMessage("Searching installed products that can be updated with: \"" + patchDescription.Arp.DisplayName + "\".");
                // All code below reads its candidates from
                // torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets, as left by
                // this call and by the optional --install filter.
                FindAllCompatibleInstallations(patchDescription);

                // An empty --install value is treated like an absent one here, so in that case the
                // filter is skipped and every compatible installation remains a candidate.
                if (!string.IsNullOrEmpty(MsCmdLineStates.Install))
                {
                    // --install parameter given:
                    //
                    // Take the explicitly given product as the only target product
                    FilterCompatibleInstallations(FindInstalledProduct(MsCmdLineStates.Install, patchDescription));

                    // one target installation must be given
                    if (torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets != null && torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count > 0)
                    {
                        // After filtering, the first remaining set is the product named by
                        // --install, and its registry key name is logged.
                        string msg = "The --install option is supplied to update main product \"" + torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.RegistryKeyName + "\".";
                        Logger.Instance.LogInfoMessage(msg);
                    }
                }

                // Only one product installation to update
                // + MainPatchGuid must match
                // + --install parameter must be given
                if (torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count == 1 && MsCmdLineStates.Install != null)
                {
                    // The condition above only tests Install for null, while the filter tests
                    // IsNullOrEmpty. An empty Install value can therefore reach this block with an
                    // unfiltered list that happens to hold exactly one set.
                    Logger.Instance.LogTraceMessage("Installed product \"" + torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.InstallLocation + "\" found. Find the sub-patch to apply.");

                    // find the sub-patch for the target installtion based on the given --install parameter
                    PatchDescriptionPatch patchToInstall = FindPatchToInstall(patchDescription, torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry);

                    // Only a null result matters here. It ends the run as a reported error, with
                    // the target's install location placed in the message.
                    if (patchToInstall == null)
                    {
                        Logger.Instance.LogErrorMessage(string.Format(UserInterface.Forms.Properties.Resources.ProductIncompatibelWithPatchError_Text, torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.InstallLocation));
                        if (!MsCmdLineStates.NoGui)
                        {
                            MessageBoxes.UniversalMessageBox(string.Format(UserInterface.Forms.Properties.Resources.ProductIncompatibelWithPatchError_Text, torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.InstallLocation), UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        }

                        MainResultError = true;
                        MainResultErrorReported = true;
                        return mainPatchGuid;
                    }
                }

                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CheckRunningProgs);
                // programs.txt is looked for directly inside the extraction folder.
                var filePath = Path.Combine(TempExtractionDirectory.FullName, "programs.txt");

                // check if programs.txt file exist
                if (!File.Exists(filePath))
                {
                    // When the file is absent, an empty path is passed on instead, and
                    // CheckRunningProgramsPatchInstaller receives that empty string.
                    filePath = string.Empty;
                }

                // A true result means programs are still running and setup must stop. The run
                // counts as cancelled, and MainResultError stays true.
                if (CheckRunningProgramsPatchInstaller(filePath))
                {
                    // if there are active programs user can close it or continue with instalation
                    UserCancelledSetup = true;
                    return mainPatchGuid;
                }

                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_InitializingPatch);

                // This flag is combined across all targets in the install loop. It decides
                // MainResultError only if the loop finishes without an early return.
                bool setupSucceeded = true;

                // The unattended branch shows no dialogs and runs the lock check only for the
                // first allowed set. It never sets SelectedToUpdate itself, so the install loop
                // below installs only sets already flagged by the calls made earlier.
                if (MsCmdLineStates.NoGui)
                {
                    Logger.Instance.LogInfoMessage("The --nogui option is supplied for unattended install.");
                    try
                    {
                        SetProgressMessage(Resource.PatchInstaller_ManageInstall_Analyzing_Target_Installations___);
                        // A false result ends the unattended run as a cancellation, with
                        // MainResultError still true.
                        if (!ProcessTargetInstallationSupportMessages(patchDescription))
                        {
                            UserCancelledSetup = true;
                            return mainPatchGuid;
                        }

                        string reason = string.Empty;
                        // FindPatchLocks returns false when a precondition blocks the target and
                        // supplies the text through reason. That text is appended after the
                        // install location in the logged error.
                        if (!FindPatchLocks(torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry, patchDescription, out reason))
                        {
                            string updateErrorText = "Could not update product installation at:\r\n\"" + torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.InstallLocation + "\"\r\n. Reason:\r\n\r\n" + reason;
                            Logger.Instance.LogErrorMessage(updateErrorText);

                            MainResultErrorReported = true;
                            MainResultError = true;
                            return mainPatchGuid;
                        }
                    }
                    catch (Exception ex)
                    {
                        // In the unattended branch, an exception during the analysis or the lock
                        // check ends the run as a reported error. The message names the first
                        // set's registry key.
                        Logger.Instance.LogErrorMessage("Could not install update for product \"" + torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.RegistryKeyName + "\". Reason: \"" + ex.Message + "\"");
                        Logger.Instance.LogTraceMessage("Stack trace: " + ex.StackTrace);
                        MainResultErrorReported = true;
                        MainResultError = true;
                        return mainPatchGuid;
                    }
                }
                else // Gui is supported
                {
                    #region Loop through welcome/readme/progInst/error msgs

                    // The dialog loop is driven by nextToShow together with the last DialogResult.
                    // Each block runs when nextToShow names it or the previous dialog returned OK,
                    // so an OK result flows straight from welcome through readme to selection
                    // within one pass.
                    bool doneWithMessages = false;
                    string nextToShow = "ShowPatchInstallerWelcomeDialog";
                    // The loop starts with OK so that the first pass begins at the welcome dialog.
                    DialogResult retVal = DialogResult.OK;

                    SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);

                    while (!doneWithMessages)
                    {
                        SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);
                        // welcome message
                        // NOTE: welcome dlg contains original message from PatchInstaller.xml
                        // - which is patchversion.ispname of the target patch (see new spec)
                        if (nextToShow.Equals("ShowPatchInstallerWelcomeDialog", StringComparison.OrdinalIgnoreCase) || DialogResult.OK == retVal)
                        {
                            // Any welcome result other than OK or Cancel skips the later blocks,
                            // and doneWithMessages stays false. Because nextToShow is still the
                            // welcome dialog, the next pass shows it again.
                            retVal = ShowPatchInstallerWelcomeDialog();
                            nextToShow = "ShowPatchInstallerWelcomeDialog";

                            if (DialogResult.Cancel == retVal)
                            {
                                Logger.Instance.LogTraceMessage("User cancelled torneTec Setup.");
                                UserCancelledSetup = true;
                                MainResultError = false;
                                return mainPatchGuid;
                            }
                        }

                        if (nextToShow.Equals("LastMinuteInformationDialog", StringComparison.OrdinalIgnoreCase) || DialogResult.OK == retVal)
                        {
                            SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);
                            // Last Minute Information
                            string readMefilePath = Filesystem.EndWithPathSeperator(TempExtractionDirectory.ToString()) + "readme.txt";
                            string readMeRtf = Filesystem.EndWithPathSeperator(TempExtractionDirectory.ToString()) + "readme.rtf";
                            if (File.Exists(readMefilePath) || File.Exists(readMeRtf))
                            {
                                // decide which formatting should be used .rtf or .txt
                                if (File.Exists(readMefilePath))
                                {
                                    retVal = ShowLastMinuteInformationDialog(readMefilePath);
                                }
                                else if (File.Exists(readMeRtf))
                                {
                                    retVal = ShowLastMinuteInformationDialog(readMeRtf);
                                }

                                // Resetting nextToShow to the welcome dialog means that a Retry
                                // from the readme dialog skips the selection block. The next pass
                                // then starts again at the welcome dialog, which acts as a back
                                // step.
                                nextToShow = "ShowPatchInstallerWelcomeDialog";
                                if (DialogResult.Cancel == retVal)
                                {
                                    Logger.Instance.LogTraceMessage("User cancelled torneTec Setup.");
                                    UserCancelledSetup = true;
                                    MainResultError = false;
                                    return mainPatchGuid;
                                }
                            }
                            else
                            {
                                nextToShow = "ShowPatchInstallerWelcomeDialog";
                            }

                            // A Retry keeps the loop running. Any other result other than Cancel
                            // marks the messages as done, and the later blocks still run only if
                            // that result is OK.
                            if (DialogResult.Retry == retVal)
                            {
                                doneWithMessages = false;
                            }
                            else
                            {
                                doneWithMessages = true;
                            }
                        }

                        if (nextToShow.Equals("SelectProductInstancesDialog", StringComparison.OrdinalIgnoreCase) || DialogResult.OK == retVal)
                        {
                            // if there are more than one installed product to update or Install state is not given ask the user
                            // 1) Assign compatible installations to sublist of user selectable
                            SetProgressMessage(Resource.PatchInstaller_ManageInstall_Analyzing_Target_Installations___);
                            // This step runs again each time the selection block is entered,
                            // including after a retry from the error summary.
                            if (!ProcessTargetInstallationSupportMessages(patchDescription))
                            {
                                UserCancelledSetup = true;
                                return mainPatchGuid;
                            }

                            //one installation to update
                            if (1 == torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count)
                            {
                                Logger.Instance.LogTraceMessage("One product instance installed and can be updated.");
                                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);
                                if (DialogResult.Cancel == MessageBoxes.UniversalMessageBox("Do you want to install an update for the product installation at " + torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].TargetArpEntry.InstallLocation + "?\nClick OK to install the update, Cancel to exit torneTec Setup.", UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                                {
                                    Logger.Instance.LogTraceMessage("User cancelled installation.");
                                    UserCancelledSetup = true;
                                    MainResultError = false;
                                    return mainPatchGuid;
                                }

                                // always update a product if there is only one instance installed
                                torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[0].SelectedToUpdate = true;
                            }
                            else if (0 < torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count)
                            {
                                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);
                                Logger.Instance.LogTraceMessage("More than one product instance installed that can be updated. Showing selection dialog.");
                                // With several candidates, the selection dialog decides which sets
                                // get SelectedToUpdate. A Retry here sets nextToShow to the readme
                                // dialog, so the next pass shows the readme, or the welcome dialog
                                // if there is no readme, before the selection appears again.
                                retVal = ShowSelectProductInstancesToPatchDialog(patchDescription);
                                nextToShow = "LastMinuteInformationDialog";
                                if (DialogResult.Cancel == retVal)
                                {
                                    Logger.Instance.LogTraceMessage("User cancelled torneTec Setup.");
                                    UserCancelledSetup = true;
                                    MainResultError = false;
                                    return mainPatchGuid;
                                }

                                // A Yes result with nothing selected is not treated as an error.
                                // The loop ends, no target is installed, and the global resources
                                // below are still installed.
                                if (DialogResult.Yes == retVal && torneTecPatch.TargetInstallationsSets.SelectedCount == 0)
                                {
                                    Logger.Instance.LogInfoMessage("User selected no product instance for update.");
                                    MainResultError = false;
                                }
                            }

                            // When no candidate exists, neither branch above runs. retVal stays
                            // OK, the messages are marked done, and the lock check is skipped
                            // because SelectedCount is zero.
                            if (DialogResult.Retry == retVal)
                            {
                                doneWithMessages = false;
                            }
                            else
                            {
                                doneWithMessages = true;
                            }
                        }

                        // Condition's fulfilled only when user selected retVal == DialogResult.OK == 1
                        if (DialogResult.OK == retVal && torneTecPatch.TargetInstallationsSets.SelectedCount > 0)
                        {
                            #region step3 - check preconditions (FindPatchLocks)

                            // Every allowed set has its message and blocked flag reset before
                            // checking, selected or not, so a retried pass never carries results
                            // over from the previous pass.
                            bool atLeastOneForbiddenPrecondition = false;
                            foreach (TargetInstallation curSet in torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets)
                            {
                                curSet.TargetProductsMessage = new StringBuilder();
                                curSet.IsBlockedInstallation = false;
                                if (curSet.SelectedToUpdate)
                                {
                                    string reason = string.Empty;
                                    if (!FindPatchLocks(curSet.TargetArpEntry, patchDescription, out reason))
                                    {
                                        string updateErrorText = "Could not update product installation at: \"" + curSet.TargetArpEntry.InstallLocation + "\". Reason:";

                                        if (!string.IsNullOrEmpty(reason))
                                        {
                                            // there is additional 'reason'
                                            curSet.TargetProductsMessage.AppendLine(updateErrorText);
                                            curSet.TargetProductsMessage.Append(reason);
                                            // The set is marked as blocked whether or not
                                            // FindPatchLocks gave a reason. With an empty reason,
                                            // the set adds only a blank line to the summary below.
                                            curSet.IsBlockedInstallation = true;
                                        }

                                        curSet.IsBlockedInstallation = true;
                                        atLeastOneForbiddenPrecondition = true;
                                    }
                                }
                            }

                            // Only sets marked as blocked contribute text. Each set's message is
                            // followed by an empty line in the summary.
                            if (atLeastOneForbiddenPrecondition)
                            {
                                StringBuilder blockedInstallTargetAndReason = new StringBuilder();
                                foreach (TargetInstallation curSet in torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets)
                                {
                                    if (curSet.IsBlockedInstallation)
                                    {
                                        blockedInstallTargetAndReason.Append(curSet.TargetProductsMessage);
                                        blockedInstallTargetAndReason.AppendLine();
                                    }
                                }

                                // log warning and hard exit -- quit whole installation
                                {
                                    bool allowRetryInDisplay = true;

                                    Logger.Instance.LogWarningMessage("Forbidden precondition found:");
                                    Logger.Instance.LogWarningMessage(blockedInstallTargetAndReason.ToString());
                                    Logger.Instance.LogWarningMessage(Resource.torneTec_Setup_will_be_closed_);

                                    // With only one allowed set there is nothing else to choose,
                                    // so the summary is shown without a retry option.
                                    if (1 == torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count)
                                    {
                                        allowRetryInDisplay = false;
                                    }

                                    SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CollectingUserInput);
                                    // Setting nextToShow to the selection dialog means that a
                                    // non-OK, non-Cancel result from the summary goes straight
                                    // back to product selection on the next pass.
                                    retVal = ShowErrorSummaryDialog(blockedInstallTargetAndReason.ToString(), allowRetryInDisplay);
                                    nextToShow = "SelectProductInstancesDialog";
                                    // without a retry option the summary, however it is closed, ends the whole
                                    // installation as an error
                                    if (!allowRetryInDisplay)
                                    {
                                        MainResultError = true;
                                        MainResultErrorReported = true;
                                        return mainPatchGuid;
                                    }

                                    // Cancelling the summary counts as a user cancellation and
                                    // clears MainResultError.
                                    if (DialogResult.Cancel == retVal)
                                    {
                                        Logger.Instance.LogTraceMessage("User cancelled torneTec Setup.");
                                        UserCancelledSetup = true;
                                        MainResultError = false;
                                        return mainPatchGuid;
                                    }

                                    // user click on OK - retry - restart from beginning
                                    MainResultError = true;
                                    // The continue restarts the loop with MainResultError still
                                    // true. An OK from the summary passes the welcome-or-OK test,
                                    // so the welcome dialog is shown first again.
                                    doneWithMessages = false;
                                    continue;
                                }
                            }

                            #endregion
                        }
                    }

                    #endregion
                }

                // This point is reached after the unattended checks or once the dialog loop ends
                // without a return.
                PatchInstaller.DoInstall = true;
                // The progress bar is advanced by one here, once more after the MSI wait, and a
                // third time after the install loop.
                BackgroundWindow.ProgressBarIncrement(1);
                SetProgressMessage(Resource.PatchInstaller_ManageInstall_Installing_Global_Resources___);

                // Install GlobalResources based on the customActionUseCase
                // NewDsPatchInfo: DllsAndExesFolder independend process,
                // OldDsPatchInfo is dependend from the update type which concenrns full/patch deployment
                if (!InstallGlobalResources())
                {
                    // Global resources are installed before any target and whether or not a target
                    // is selected. A failure here ends the run before any product is patched.
                    MainResultError = true;
                    Logger.Instance.LogErrorMessage(Resource.PatchInstaller_ManageInstall_);
                    if (!MsCmdLineStates.NoGui)
                    {
                        MessageBoxes.UniversalMessageBox(Resource.PatchInstaller_ManageInstall_, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }

                    MainResultErrorReported = true;
                    return mainPatchGuid;
                }

                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_WaitMSI);
                // The MSI wait runs once before the first target and again after each target
                // inside the loop.
                MsiInProgress.PollIsNoMsiInProgress(1, 30);
                BackgroundWindow.ProgressBarIncrement(1);

                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_InstallingPatch);
                // Every allowed set is visited, but only the selected ones are installed. Each
                // target has its own try block, so a failure marks setupSucceeded as false while
                // the remaining targets are still attempted.
                foreach (TargetInstallation curSet in torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets)
                {
                    if (curSet.SelectedToUpdate)
                    {
                        try
                        {
                            // Apply the selected PatchDescriptionPatch for the current TargetInstallationsSet to all installations
                            // assigned to this set
                            Logger.Instance.LogInfoMessage("Installing patch \"" + patchDescription.PatchVersion.MainPatchVersion + "\" for product \"" + curSet.TargetArpEntry.InstallLocation + "\".");
                            Logger.Instance.LogTraceMessage("MainPatchGuid: \"" + patchDescription.PatchVersion.MainPatchGuid + "\" product ArpRegistryKeyName: \"" + curSet.TargetArpEntry.RegistryKeyName + "\".");

                            BackgroundWindow.SetBackgroundLblText(patchDescription.PatchVersion.InstallationInfoName);

                            // additional Logging and access to whatever is stored in registry in Arp.InstallProperties Registry entry
                            PropertiesFromRegistry = GetValueDataFromProductArp(curSet.TargetArpEntry, "InstallProperties");
                            if (!string.IsNullOrEmpty(PropertiesFromRegistry))
                            {
                                Logger.Instance.LogTraceMessage("Stored Property String from Product is: \"" + PropertiesFromRegistry + "\"");
                            }

                            // delete identity File
                            DeleteFileFromTemp("CustomActionInfo.xml");
                            bool installSucceeded = false;

                            // run the installation and the firewall configuration in the background
                            var installTask = Task.Run(() =>
                            {
                                installSucceeded = Install(patchDescription, curSet.TargetPatchDescription, curSet.TargetArpEntry);
                                if (installSucceeded)
                                {
                                    installSucceeded = ConfigureFirewallRules(patchDescription, curSet);
                                }
                            });
                            // The UI thread polls for completion while processing window messages
                            // through Application.DoEvents. Because of this the background window
                            // keeps repainting during the install, and installSucceeded is read
                            // only once the task has finished.
                            while (!installTask.IsCompleted)
                            {
                                // avoid ui freeze:
                                Application.DoEvents();
                            }

                            // delete identity File:
                            DeleteFileFromTemp("CustomActionInfo.xml");

                            if (installSucceeded)
                            {
                                Logger.Instance.LogTraceMessage("MainPatchGuid: \"" + patchDescription.PatchVersion.MainPatchGuid + "\" product ArpRegistryKeyName: \"" + curSet.TargetArpEntry.RegistryKeyName + "\".");
                                Logger.Instance.LogTraceMessage("Installed patch \"" + patchDescription.PatchVersion.MainPatchVersion + "\" for product \"" + curSet.TargetArpEntry.InstallLocation + "\".");

                                // write the information into the global log file
                                var glog = new Helpers.GlobalLogging.GlobalLog();
                                // Each successful target adds an "Install" entry to the global
                                // log. The entry uses the patch's info name and kind, with the
                                // logging folder derived from MainPatchGuid.
                                var installationInfoName = patchDescription.PatchVersion.InstallationInfoName;
                                var kind = patchDescription.PatchVersion.Kind;
                                var loggingDir = GetLoggingDir(patchDescription.PatchVersion.MainPatchGuid);
                                glog.CreateGlobalLogEntry(installationInfoName, kind, "Install", loggingDir);

                                // An error that Install reported (a failed ARP patch entry) fails the run,
                                // because the final result is taken from setupSucceeded below.
                                setupSucceeded &= !MainResultErrorReported;
                            }
                            else
                            {
                                Logger.Instance.LogErrorMessage("Patch could not be successfully installed to product \"" + curSet.TargetArpEntry.RegistryKeyName + "\".");
                                // A failed target turns the whole run into a failure once the loop
                                // ends. Later targets are still installed.
                                setupSucceeded = false;
                                if (!MsCmdLineStates.NoGui)
                                {
                                    MessageBoxes.UniversalMessageBox(string.Format(UserInterface.Forms.Properties.Resources.AplyPatchToProductError_Text, curSet.TargetArpEntry.InstallLocation), UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                }

                                MainResultErrorReported = true;
                            }

                            // The firewall rules were already configured inside the task above.
                            // This message is replaced immediately by the MSI wait message.
                            SetProgressMessage(UserInterface.Forms.Properties.Resources.BackGroundWindow_Activity_SetFirewallRules);

                            SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_WaitMSI);
                            MsiInProgress.PollIsNoMsiInProgress(1, 30);

                            SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_InitializingPatch);
                        }
                        catch (Exception ex)
                        {
                            // An exception thrown on the UI thread for one target is handled in
                            // the same way as a failed install. The message names the patch GUID
                            // and the target's registry key.
                            Logger.Instance.LogErrorMessage("Could not install patch \"" + patchDescription.PatchVersion.MainPatchGuid + "\" for product \"" + curSet.TargetArpEntry.RegistryKeyName + "\". Reason: \"" + ex.Message + "\".");
                            Logger.Instance.LogTraceMessage("Stack trace: " + ex.StackTrace);
                            setupSucceeded = false;
                            if (!MsCmdLineStates.NoGui)
                            {
                                MessageBoxes.UniversalMessageBox(string.Format(UserInterface.Forms.Properties.Resources.AplyPatchToProductError_Text, curSet.TargetArpEntry.InstallLocation), UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            }

                            MainResultErrorReported = true;
                        }
                    }
                }

                BackgroundWindow.ProgressBarIncrement(1);

                // This overwrites any earlier value, including the false set for an empty
                // selection. For example, two selected targets where the second fails give
                // setupSucceeded false, so MainResultError becomes true.
                MainResultError = !setupSucceeded;
            }
            catch (Exception ex)
            {
                // This catch handles failures in the second phase outside the per-target blocks.
                // It logs ex.StackTrace and, unlike the first catch, writes nothing to standard
                // error.
                MainResultError = true;
                MainResultErrorReported = true;
                Logger.Instance.LogErrorMessage("Could not install the update. Reason: \"" + ex.Message + "\"");
                Logger.Instance.LogTraceMessage("Stack trace: " + ex.StackTrace);
                if (!MsCmdLineStates.NoGui)
                {
                    MessageBoxes.UniversalMessageBox(ex.Message, UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }

                return mainPatchGuid;
            }
            finally
            {
                // Perform cleanup operations
                try
                {
                    // ReSharper disable once PossibleNullReferenceException - see if opertation above
                    if (TempExtractionDirectory != null)
                    {
                        // The finally block also runs after every early return in the second
                        // phase, including cancellations, so the Finishing progress text appears
                        // in all of those cases. The temporary folder itself is not deleted here.
                        SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_Finishing);
                    }
                }
                catch (Exception cleanupException)
                {
                    // A failure while updating progress is only traced, so it cannot replace the
                    // result already decided or the value being returned.
                    Logger.Instance.LogTraceMessage("Ignoring error during cleanup: \"" + cleanupException.Message + "\".");
                }
            }

            // The summary is logged only when the second phase finished without an early return.
            // It reflects MainResultError as set from setupSucceeded.
            if (MainResultError)
            {
                Logger.Instance.LogErrorMessage("Error updating products!");
            }
            else
            {
                Logger.Instance.LogTraceMessage("Updating products has finished.");
            }

            // The patch's MainPatchGuid is returned whether the run succeeded or failed. Callers
            // read the outcome from the static result flags.
            return mainPatchGuid;
        }
    }
}
