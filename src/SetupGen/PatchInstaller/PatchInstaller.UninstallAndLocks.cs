namespace torneTec.SetupGen.PatchInstaller;
using System;
using System.IO;
using System.Security;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using System.Threading.Tasks;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.PatchInstaller.torneTecPatch;
using torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper;
using torneTec.SetupGen.PatchInstaller.Utils;
using torneTec.SetupGen.PatchInstaller.CommandLine;
using torneTec.SetupGen.PatchInstaller.UserInterface;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;

/// <summary>
/// The PatchInstaller class.
/// </summary>
public static partial class PatchInstaller
{
    /// <summary>
    /// Manage the uninstallation.
    /// </summary>
    /// <returns>The patch version GUID</returns>
    internal static string ManageUninstall()
    {
        // Holds a fallback identifier so that the early returns below still give the caller a
        // value; it is replaced by the description's main patch GUID once the description has been
        // read.
        string mainPatchGuid = PatchInstallerInformation.CleanPatchInstallerInternalName;

        // Check if updated PatchInstaller is started
        string programName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
        // Uninstall must be started as MergedPatchInstaller.exe (compared case-insensitively);
        // under any other file name the run is refused before anything but the error flags is
        // touched.
        if (false == programName.Equals("MergedPatchInstaller.exe", StringComparison.OrdinalIgnoreCase))
        {
            // Invalid startup
            Logger.Instance.LogErrorMessage(string.Format(Properties.Resource.Uninstall_use_local_PatchInstaller_to_uninstall_update, programName));
            Logger.Instance.LogErrorMessage(Properties.Resource.Use_the_MergedPatchInstaller_exe_file_on_the_local_drive);
            if (!MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(string.Format(Properties.Resource.Uninstall_use_local_PatchInstaller_to_uninstall_update, programName)
                    + " "
                    + Properties.Resource.Use_the_MergedPatchInstaller_exe_file_on_the_local_drive,
                    UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }

            // Both flags are set so the caller treats the run as failed and knows the user has
            // already been told, which avoids a second generic error.
            MainResultError = true;
            MainResultErrorReported = true;
            return mainPatchGuid;
        }

        // From here on the run is an uninstall, and MainResultError is preset to true; only the
        // explicit success or accepted-cancel paths below clear it, so any path that simply falls
        // through counts as failed.
        DoInstall = false;
        MainResultError = true;
        // The patch description and its files are read from the directory of the running
        // executable.
        DirectoryInfo patchExtractionDir = new DirectoryInfo(Application.StartupPath);
        PatchDescription patchDescription = GetPatchDescriptionAndFiles(patchExtractionDir);
        if (patchDescription is null)
        {
            // One fixed and one localized log line come before the box, and the run ends as a
            // reported failure.
            Logger.Instance.LogErrorMessage("Could not create the PatchDescription object.");
            Logger.Instance.LogErrorMessage(Properties.Resource.PatchInstaller_PatchInstallerMain_Cannot_not_find_PatchDescription);
            if (!MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(Properties.Resource.PatchInstaller_PatchInstallerMain_Cannot_not_find_PatchDescription,
                    UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);
            }

            MainResultError = true;
            MainResultErrorReported = true;
            return mainPatchGuid;
        }

        // From here on, every return hands back the GUID read from the description instead of the
        // fallback.
        mainPatchGuid = patchDescription.PatchVersion.MainPatchGuid;
        string name = string.Empty;

        // search all installed torneTec products
        Logger.Instance.LogTraceMessage("Searching installed products.");
        FindAllCompatibleInstallations(patchDescription);

        // Check if there is a program used.
        SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_CheckRunningProgs);
        // The list of programs to check is optional: when programs.txt is absent next to the
        // executable, CheckRunningProgramsPatchInstaller is called with an empty path instead.
        string programFile = Path.Combine(Application.StartupPath, "programs.txt");
        if (!File.Exists(programFile))
        {
            programFile = string.Empty;
        }

        // A true result is treated as a user cancel; MainResultError stays true from the preset
        // above, so the run still ends as not successful.
        if (CheckRunningProgramsPatchInstaller(programFile))
        {
            UserCancelledSetup = true;
            return mainPatchGuid;
        }

        SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_InitializingPatch);
        // Maps main product names to the installed instance of this update; when no product is
        // named on the command line, its count decides below which product is uninstalled.
        Dictionary<string, PatchDescriptionPatch> installedInstances = FindInstalledPatchInstances(patchDescription);

        // Get product from command line
        if (!string.IsNullOrEmpty(MsCmdLineStates.Uninstall))
        {
            // An explicit product name on the command line wins over any instances found, even
            // when several are installed.
            name = MsCmdLineStates.Uninstall;
            Logger.Instance.LogTraceMessage("The --uninstall option is supplied: uninstalling update for main product " + '"' + name + '"' + ".");
        }
        else if (installedInstances.Count == 1)
        {
            // With exactly one installed instance, its product name is taken automatically. With
            // none, name stays empty and the lookup below runs with that empty name.
            name = installedInstances.Keys.First();
            Logger.Instance.LogTraceMessage("Found an installed update. Uninstalling update for main product " + '"' + name + '"' + ".");
        }
        else if (installedInstances.Count > 1)
        {
            // More than one installed instance without an explicit name cannot be resolved, so the
            // run stops with a reported error.
            string messageText = Properties.Resource.Instance_is_ambiguous;
            Logger.Instance.LogErrorMessage(messageText);
            if (!MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(messageText,
                    UserInterface.Forms.Properties.Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);
            }

            MainResultError = true;
            MainResultErrorReported = true;
            return mainPatchGuid;
        }

        Logger.Instance.LogTraceMessage("The --uninstall command is supplied: uninstalling update for main product " + '"' + name + '"' + ".");
        try
        {
            string progressStatusText = patchDescription.PatchVersion.InstallationInfoName;
            // While the product is looked up, the background window label shows the installation
            // info name from the description.
            BackgroundWindow.SetBackgroundLblText(progressStatusText);

            Logger.Instance.LogTraceMessage("Searching installed update version "
                                            + '"' + patchDescription.PatchVersion.MainPatchVersion + '"'
                                            + " for product "
                                            + '"' + name + '"' + " to uninstall.");
            // Resolves both the main product entry and the installed patch for the chosen name;
            // both out values are used only in the else branch.
            if (!FindInstalledProductAndPatch(name, patchDescription, out var mainProduct, out var patchToDelete))
            {
                string message = string.Format(Properties.Resource.PatchInstaller_ManageUninstall_NoUpdateInstalled_ForProduct, name);
                Logger.Instance.LogErrorMessage(message);
                if (!MsCmdLineStates.NoGui)
                {
                    MessageBoxes.UniversalMessageBox(message,
                        UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);
                }

                // MainResultError is still true from the preset, so only the reported flag has to
                // be set; execution then falls to the end of the method without the success log.
                MainResultErrorReported = true;
            }
            else
            {
                Logger.Instance.LogTraceMessage("Found installed product and patch. Asking user to confirm the uninstall.");
                BackgroundWindow.SetBackgroundLblText(progressStatusText);
                mainPatchGuid = patchDescription.PatchVersion.MainPatchGuid;

                // get ARP main entry for product
                ArpMainEntry mainEntry = ArpMainEntryHelper.GetArpMainEntry(name);

                // check if patch is listed in ARP
                if (!patchDescription.Arp.Visible)
                {
                    // An update hidden from the ARP listing is not removed; this is reported as
                    // information, and the run ends as successful with nothing changed.
                    Logger.Instance.LogInfoMessage(string.Format(UserInterface.Forms.Properties.Resources.Msg_UninstallNotSupported, patchDescription.Arp.DisplayName, patchDescription.Arp.DisplayVersion));
                    if (!MsCmdLineStates.NoGui)
                    {
                        MessageBoxes.UniversalMessageBox(string.Format(UserInterface.Forms.Properties.Resources.Msg_UninstallNotSupported, patchDescription.Arp.DisplayName, patchDescription.Arp.DisplayVersion),
                            UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information,
                            MessageBoxDefaultButton.Button1);
                    }

                    // Clearing the flag makes this refusal a normal end rather than an error;
                    // UserCancelledSetup is left unchanged.
                    MainResultError = false;
                    return mainPatchGuid;
                }

                // permissions to modify the installation set must be granted
                string errorDirs = string.Empty;
                Logger.Instance.LogTraceMessage("Check if installation set is active.");
                // An inactive installation set refuses the uninstall (1602, as the install's refusal of
                // inactive sets), as does a failure to read the active state, which is reported via errorDirs.
                if (!patchDescription.PatchVersion.AllowPatchInactiveSetup)
                {
                    // This check runs only when the description forbids patching inactive sets,
                    // and it uses the install location of the product found above, not the one in
                    // the ARP main entry.
                    if (!ArpMainEntryHelper.IsActiveSet(mainProduct.InstallLocation, out errorDirs))
                    {
                        MainResultError = true;
                        // Setting both flags makes the refusal count as a run that was cancelled
                        // and failed.
                        UserCancelledSetup = true;
                        if (!string.IsNullOrEmpty(errorDirs))
                        {
                            Logger.Instance.LogErrorMessage("Could not get IsActive information from installation at: " + mainProduct.InstallLocation);
                            Logger.Instance.LogErrorMessage("Reason: " + errorDirs);
                            MainResultError = true;
                        }

                        // The message names the location recorded in the ARP main entry, or the
                        // literal Unknown when that entry has none, even though the check itself
                        // used mainProduct.InstallLocation.
                        string installSetLocation = "Unknown";
                        string registryInstallLocation = mainEntry.InstallLocation;
                        if (!string.IsNullOrEmpty(registryInstallLocation))
                        {
                            installSetLocation = registryInstallLocation;
                        }

                        string msg = string.Format(UserInterface.Forms.Properties.Resources.Msg_Patch_Set_Not_Active, installSetLocation, mainProduct.RegistryKeyName);
                        Logger.Instance.LogErrorMessage(msg);
                        if (!MsCmdLineStates.NoGui)
                        {
                            MessageBoxes.UniversalMessageBox(msg,
                                UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);
                        }

                        return mainPatchGuid;
                    }
                }

                Logger.Instance.LogTraceMessage("Installation set is active or inactive installation set can be modified.");

                // ask for permission
                DialogResult result = DialogResult.Yes;
                // Without a GUI there is no confirmation: result keeps its preset Yes, which is
                // not Cancel, so the removal goes ahead.
                if (!MsCmdLineStates.NoGui)
                {
                    // Cancel on the welcome dialog ends the run as a user cancel that is not an
                    // error; any other result goes on to the confirmation box.
                    DialogResult welcomeResult = ShowPatchInstallerWelcomeDialog();

                    if (DialogResult.Cancel == welcomeResult)
                    {
                        Logger.Instance.LogTraceMessage("User cancelled torneTec Setup.");
                        UserCancelledSetup = true;
                        MainResultError = false;
                        return mainPatchGuid;
                    }

                    // Read before the confirmation box; the same read is repeated after it so that
                    // the no-GUI path, which skips this block, also fills PropertiesFromRegistry.
                    PropertiesFromRegistry = GetValueDataFromProductArp(mainProduct, "InstallProperties");
                    string installLocation = GetValueDataFromProductArp(mainProduct, "InstallLocation");
                    // The confirmation shows the installation info name and the install location
                    // from the product's ARP data; its default button is Cancel, so pressing Enter
                    // does not start the removal.
                    result = MessageBoxes.UniversalMessageBox(
                        string.Format(UserInterface.Forms.Properties.Resources.Boottrapper_Uninstall_ConfirmUninstallPatch_Text, progressStatusText, installLocation),
                        UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2);
                }

                if (DialogResult.Cancel == result)
                {
                    // Cancelling the confirmation is not an error: MainResultError is cleared and
                    // the user-cancel flag is set, as for the welcome dialog.
                    Logger.Instance.LogInfoMessage("User has cancelled uninstall.");
                    UserCancelledSetup = true;
                    MainResultError = false;
                    return mainPatchGuid;
                }

                // On the no-GUI path this second read is the only one.
                PropertiesFromRegistry = GetValueDataFromProductArp(mainProduct, "InstallProperties");

                // Update progressbar
                BackgroundWindow.ProgressBarIncrement(1);

                // execute uninstall
                Logger.Instance.LogInfoMessage("Uninstalling update...");

                // delete residues during uninstall, if there is any
                DeleteFileFromTemp("CustomActionInfo.xml");

                // Written by the task and read after the wait loop. If UninstallPatchFromProduct
                // throws, the Task.Run task becomes faulted without the exception being rethrown
                // here, so patchRemoved stays false and the not-removed branch runs.
                bool patchRemoved = false;

                // execute uninstall

                Task uninstallTask = Task.Run(() =>
                {
                    // Runs with and without --nogui, as the command line offers both.
                    patchRemoved = UninstallPatchFromProduct(patchToDelete, mainProduct);
                });

                // The uninstall runs on a pool thread. Pumping messages here keeps the
                // background window responsive until that task completes.
                while (!uninstallTask.IsCompleted)
                {
                    Application.DoEvents();
                }

                // A successful removal writes an Uninstall entry to the global log in the logging
                // directory for the main patch GUID, then decides whether clean-up is allowed.
                if (patchRemoved)
                {
                    Logger.Instance.LogTraceMessage(string.Format("Patch successfully uninstalled: {0}", patchToDelete.Version));
                    // The temp file is deleted before the removal and again in both the success
                    // and the failure branch, so the delete runs again however the removal ends.
                    DeleteFileFromTemp("CustomActionInfo.xml");
                    // The global log entry records the installation info name, the setup kind from
                    // the description and the action Uninstall.
                    Helpers.GlobalLogging.GlobalLog globalLog = new Helpers.GlobalLogging.GlobalLog();
                    string installationInfoName = patchDescription.PatchVersion.InstallationInfoName;
                    string kindOfSetup = patchDescription.PatchVersion.Kind;
                    var loggingDir = GetLoggingDir(patchDescription.PatchVersion.MainPatchGuid);
                    globalLog.CreateGlobalLogEntry(installationInfoName, kindOfSetup, "Uninstall", loggingDir);

                    // Update progressbar
                    BackgroundWindow.ProgressBarIncrement(1);

                    // Searching again after the removal shows whether any product still carries
                    // this update. CanClearUp is true only when none remains; for example, two
                    // instances before and one removed leaves a count of 1, and clean-up stays
                    // off.
                    var remainingPatchInstances = FindInstalledPatchInstances(patchDescription);
                    if (remainingPatchInstances.Count == 0)
                    {
                        // you can actually clean up after uninstall if no patch remains
                        CanClearUp = true;
                    }
                    else
                    {
                        CanClearUp = false;
                    }

                    // In the uninstall flow, this is the only place where a completed removal
                    // clears the preset error flag.
                    MainResultError = false;
                }
                else
                {
                    // A failed removal leaves MainResultError true from the preset; the message
                    // names the product, and the flag marks the failure as already reported.
                    Logger.Instance.LogErrorMessage("Update could not be uninstalled.");
                    DeleteFileFromTemp("CustomActionInfo.xml");

                    if (!MsCmdLineStates.NoGui)
                    {
                        MessageBoxes.UniversalMessageBox(
                            string.Format(UserInterface.Forms.Properties.Resources.UninstallPatchFromProductError_Text, name),
                            UserInterface.Forms.Properties.Resources.UninstallPatchFromProductError_Caption,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button1);
                    }

                    MainResultErrorReported = true;
                }

                // Reached after both the success and the failure branch, but not from any of the
                // early returns above.
                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_WaitMSI);

                // wait for termination of MSI
                MsiInProgress.PollIsNoMsiInProgress(1, 30);
            }
        }
        catch (Exception xcp)
        {
            // Any exception in the try block ends up here, including ones from the ARP lookups and
            // the dialogs; name may still be empty if no product was chosen.
            Logger.Instance.LogErrorMessage("Could not uninstall update for product " + '"' + name + '"' + ". Reason: " + '"' + xcp.Message + '"');
            Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(xcp));

            if (!MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(
                    string.Format(UserInterface.Forms.Properties.Resources.UninstallPatchFromProductError_Text, name),
                    UserInterface.Forms.Properties.Resources.UninstallPatchFromProductError_Caption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);
            }

            // Overrides any earlier clearing of MainResultError, so an exception after a
            // successful removal still makes the run a failure.
            MainResultError = true;
            MainResultErrorReported = true;
        }

        // Only successful removals reach this log; the hidden-ARP and user-cancel paths return
        // earlier and never write it.
        if (!MainResultError)
        {
            Logger.Instance.LogInfoMessage(
                "Uninstall finished: "
                + '"' + patchDescription.PatchVersion.MainPatchVersion + '"'
                + " for main product "
                + '"' + name + '"' + ".");
        }

        return mainPatchGuid;
    }

    /// <summary>
    /// Searches the session manager minimum version.
    /// </summary>
    /// <param name="seManMinVersionPatchLock">The minimum version of the Session Manager required for this update.</param>
    /// <returns>True if the version of the installed Session Manager is valid; otherwise, false.</returns>
    internal static bool SearchSessionManagerMinVersion(string seManMinVersionPatchLock)
    {
        bool returnValue = false;
        string minSmVersion = string.Empty;

        // A missing requirement falls back to the built-in minimum.
        if (string.IsNullOrEmpty(seManMinVersionPatchLock))
        {
            minSmVersion = "23.1.0.0";
        }
        else
        {
            // 23.1 is a hard coded minimum version
            MsiVersion defaultMinVersion = new MsiVersion("23.1.0.0");
            MsiVersion newVersion = new MsiVersion(seManMinVersionPatchLock);

            if (defaultMinVersion.CompareTo(newVersion) < 0)
            {
                minSmVersion = seManMinVersionPatchLock;
            }
            else
            {
                minSmVersion = "23.1.0.0";
            }
        }

        // On failure the method builds one text, used for the error log and, with a GUI, for the
        // message box, and returns false; no shared flag is set here.
        if (false == SessionManagerVersionInformation.CheckValidSessionManagerVersion(minSmVersion))
        {
            string installedSmVersion = SessionManagerVersionInformation.GetSessionManagerVersion().ToString();
            if (installedSmVersion.Equals("0.0.0.0", StringComparison.OrdinalIgnoreCase))
            {
                installedSmVersion = "Not installed";
            }
            else
            {
                installedSmVersion = LongVersionStringToShortVersionString(installedSmVersion);
            }

            // The required version is shortened in the same way as the installed one.
            string messageText = "At least version "
                                    + LongVersionStringToShortVersionString(minSmVersion)
                                    + " of torneTec Installation Manager must be installed.\nSee: " + "http://www.setup-vendor.example/go/imupdate";

            StringBuilder textMessageBox = new StringBuilder();
            textMessageBox.Append("Currently installed torneTec Installation Manager version is: " + installedSmVersion);
            textMessageBox.AppendLine();
            textMessageBox.AppendLine();
            textMessageBox.AppendLine(messageText);
            textMessageBox.AppendLine();
            textMessageBox.AppendLine(UserInterface.Forms.Properties.Resources.Msg_Abort);

            Logger.Instance.LogErrorMessage(textMessageBox.ToString());

            if (!MsCmdLineStates.NoGui)
            {
                MessageBoxes.UniversalMessageBox(textMessageBox.ToString(),
                    UserInterface.Forms.Properties.Resources.Title_TornetecPatch,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);
            }
        }
        else
        {
            returnValue = true;
        }

        return returnValue;
    }

    /// <summary>
    /// Converts the long version string to the short version string.
    /// </summary>
    /// <param name="longVersion">The long version.</param>
    /// <returns>System.String.</returns>
    internal static string LongVersionStringToShortVersionString(string longVersion)
    {
        // Null or empty input yields 0.0 rather than an empty string.
        if (string.IsNullOrEmpty(longVersion))
        {
            return "0.0";
        }

        string[] splitVersion = longVersion.Split('.');
        // Strings with fewer than three parts, such as 23.1, are returned unchanged.
        if (splitVersion.Length < 3)
        {
            return longVersion;
        }

        if (splitVersion[2].Equals("0"))
        {
            return splitVersion[0] + "." + splitVersion[1];
        }

        return splitVersion[0] + "." + splitVersion[1] + "." + splitVersion[2];
    }

    /// <summary>
    /// Find locks defined in PatchDescription.
    /// </summary>
    /// <param name="arpMainEntry">The ARP main entry to test.</param>
    /// <param name="patchDescription">The patch description.</param>
    /// <param name="messageText">The message text.</param>
    /// <returns>True if the lock(s) return TRUE (unless no locks are found) or FALSE if at least one lock returns FALSE; otherwise, false.</returns>
    /// <exception cref="FileNotFoundException">.</exception>
    internal static bool FindPatchLocks(ArpMainEntry arpMainEntry, PatchDescription patchDescription, out string messageText)
    {
        // Starts true so that an empty lock list passes; any failing or broken lock turns it
        // false, and it never goes back to true.
        bool returnValue = true;
        messageText = string.Empty;
        // Collects one line per failing lock, each starting with a dash; the text is copied to
        // messageText only when the result is false.
        StringBuilder messageLines = new StringBuilder();

        // loop over all locks
        foreach (Level patchDescriptionLock in patchDescription.Locks)
        {
            // Null entries in the list are skipped silently.
            if (patchDescriptionLock != null)
            {
                // An entry whose level is not All and whose action is not Custom uses the standard
                // condition check; an entry with level All or action Custom, either one, is
                // evaluated by the plugin assembly instead.
                if (!patchDescriptionLock.Level1.Equals(LevelLevel.All) && !patchDescriptionLock.Action.Equals(LevelAction.Custom))
                {
                    // Skip the SessionManager element as it has already been checked and the checks are more elaborate than this
                    if (!string.IsNullOrEmpty(patchDescriptionLock.UniqueName) && patchDescriptionLock.UniqueName.Equals("SessionManager", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Instance.LogTraceMessage("Ignoring SessionManager element. Has been checked before.");
                        continue;
                    }

                    Logger.Instance.LogTraceMessage("CustomLock from patchDescription.xml");

                    // perform tests
                    Logger.Instance.LogTraceMessage("Calling CheckLockConditions");

                    // Action and level are passed as their enum names. A false result records the
                    // lock's own message, or a generic Not Allowed line when it has none, and the
                    // loop goes on to the next lock.
                    try
                    {
                        // perform the standard lock tests
                        bool conditionsAreValid = SessionManagerInformation.CheckLockConditions(
                                                                            arpMainEntry,
                                                                            patchDescriptionLock.Action.ToString(),
                                                                            patchDescriptionLock.Level1.ToString(),
                                                                            patchDescriptionLock.UniqueName,
                                                                            patchDescriptionLock.SetupGuid,
                                                                            patchDescriptionLock.Version);

                        if (!conditionsAreValid)
                        {
                            returnValue = false;
                            if (!string.IsNullOrEmpty(patchDescriptionLock.Message))
                            {
                                messageLines.AppendLine("- " + patchDescriptionLock.Message);
                            }
                            else
                            {
                                messageLines.AppendLine("- Not Allowed");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogTraceMessage("CheckLockConditions failed. Reason: " + ex.Message);
                        returnValue = false;
                        MainResultError = true;
                        // The exception is logged at trace level, the global error flag is set,
                        // and the original exception is rethrown unchanged, so the remaining locks
                        // are not evaluated.
                        throw;
                    }
                }
                else
                {
                    // get Boolean by CustomLock --> call CustomBinary

                    // Some infos for testing
                    Logger.Instance.LogTraceMessage("CustomLock from Custom Binary");

                    // Missing Binary or Execute values are only logged; the method carries on and
                    // fails further down when the file or the method cannot be found.
                    if (string.IsNullOrEmpty(patchDescriptionLock.Binary))
                    {
                        Logger.Instance.LogErrorMessage("Missing <Binary> attibute value in PatchDescription.xml!");
                    }

                    if (string.IsNullOrEmpty(patchDescriptionLock.Execute))
                    {
                        Logger.Instance.LogErrorMessage("Missing <Execute> attibute value in PatchDescription.xml!");
                    }

                    Logger.Instance.LogTraceMessage("Call Binary");
                    string messageTextCustomLock = string.Empty;

                    // read the binary (requires .Net 4.0)
                    string customBinaryPath = Filesystem.EndWithPathSeperator(TempExtractionDirectory.FullName) + patchDescriptionLock.Binary;
                    // The plugin is looked up by file name in the temporary extraction directory;
                    // a missing file sets the error flags and throws FileNotFoundException, which
                    // ends the whole lock evaluation.
                    if (File.Exists(customBinaryPath))
                    {
                        Type pluginType = null;
                        try
                        {
                            // Assembly.LoadFile loads the plugin into the running process, and the
                            // type must be named CustomLockPlugin.Plugin; a load failure is
                            // rethrown as FileNotFoundException with the original reason in its
                            // text.
                            Assembly assembly = Assembly.LoadFile(customBinaryPath);
                            pluginType = assembly.GetType("CustomLockPlugin.Plugin");
                        }
                        catch (Exception exc)
                        {
                            returnValue = false;
                            MainResultError = true;
                            string logMessage = "Could not load Custom Binary. Reason: " + exc.Message;
                            Logger.Instance.LogErrorMessage(logMessage);
                            throw new FileNotFoundException(logMessage);
                        }

                        if (pluginType != null)
                        {
                            try
                            {
                                // Execute must name a public static method, matched
                                // case-sensitively, that takes a single List<string> by reference;
                                // FlattenHierarchy lets it be found on a base class too.
                                MethodInfo method = pluginType.GetMethod(
                                    patchDescriptionLock.Execute,
                                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.OptionalParamBinding,
                                    null,
                                    new Type[] { typeof(List<string>).MakeByRefType() },
                                    null);

                                if (method != null)
                                {
                                    // invoke custom lock look on case!!!
                                    List<string> messages = new List<string>();

                                    // ByRef function arguments needed the parameters are given in an object array
                                    // after the call, the ByRef args are refelcted in it
                                    object[] arguments = new object[] { messages };

                                    // Invoke writes by-reference results back into the arguments
                                    // array, so the messages are read from arguments[0]
                                    // afterwards; this also picks up a list that the plugin
                                    // replaced rather than filled.
                                    object returnVal = null;
                                    try
                                    {
                                        // If the plugin throws, returnVal stays null, so the
                                        // failure is recorded only by the generic check-failed
                                        // text and the error flag; messages already added to the
                                        // list are still logged below.
                                        returnVal = method.Invoke(null, arguments);
                                    }
                                    catch (Exception exc)
                                    {
                                        returnValue = false;
                                        MainResultError = true;
                                        messageTextCustomLock = "Could not check CustomLock <" + patchDescriptionLock.Execute + ">! Check log files for more details.";

                                        Logger.Instance.LogErrorMessage("Could not check CustomLock <" + patchDescriptionLock.Execute + ">! Reason " + exc.Message);
                                        Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exc));
                                    }

                                    // write all messages to torneTec Setup log
                                    foreach (string message in (List<string>)arguments[0])
                                    {
                                        Logger.Instance.LogTraceMessage("Message from " + customBinaryPath + ":" + patchDescriptionLock.Execute + ": " + message);
                                    }

                                    // A null return, as after a failed invoke, skips this test. A
                                    // false return fails the lock and uses its configured message,
                                    // which may be empty, in which case no line is added below.
                                    if (returnVal != null)
                                    {
                                        if (!(bool)returnVal)
                                        {
                                            returnValue = false;
                                            messageTextCustomLock = patchDescriptionLock.Message;
                                        }
                                    }
                                }
                                else
                                {
                                    // When no matching method is found, the error flags are set
                                    // and the lock fails, but unlike the load failures nothing is
                                    // thrown, so the loop goes on to the next lock.
                                    returnValue = false;
                                    MainResultError = true;
                                    Logger.Instance.LogErrorMessage("Could not GetMethod from Custom Binary (null)");
                                }
                            }
                            catch (Exception exc)
                            {
                                // Any exception in this block not handled by the inner invoke
                                // handler, for example from GetMethod or from the cast of the
                                // return value, is reported as a load failure and rethrown as
                                // FileNotFoundException.
                                returnValue = false;
                                MainResultError = true;
                                string logMessage = "Could not load Custom Binary. Reason: " + exc.Message;
                                Logger.Instance.LogErrorMessage(logMessage);
                                throw new FileNotFoundException(logMessage);
                            }
                        }
                        else
                        {
                            // An assembly without the CustomLockPlugin.Plugin type is treated like
                            // a missing file and throws.
                            returnValue = false;
                            MainResultError = true;
                            string logMessage = "Could not load Custom Binary Types: " + "CustomLockPlugin.Plugin" + "!";
                            Logger.Instance.LogErrorMessage(logMessage);
                            throw new FileNotFoundException(logMessage);
                        }
                    }
                    else
                    {
                        returnValue = false;
                        MainResultError = true;
                        string logMessage = "Could not find Custom Binary: " + '"' + customBinaryPath + '"' + "!";
                        Logger.Instance.LogErrorMessage(logMessage);
                        throw new FileNotFoundException(logMessage);
                    }

                    // Adds the line for this lock; both a false plugin result with a message and a
                    // failed invoke end up here.
                    if (!string.IsNullOrEmpty(messageTextCustomLock))
                    {
                        returnValue = false;
                        messageLines.AppendLine("- " + messageTextCustomLock);
                    }
                }
            }
        }

        if (!returnValue)
        {
            // On failure messageText holds the collected lines; these can be empty when the only
            // failures came from plugin locks with no message or with no matching method.
            messageText = messageLines.ToString();
            Logger.Instance.LogTraceMessage(messageText);
        }

        return returnValue;
    }

    /// <summary>
    /// Shows the last minute information dialog.
    /// </summary>
    /// <param name="readMeFile">The read me file.</param>
    /// <returns>.</returns>
    internal static DialogResult ShowLastMinuteInformationDialog(string readMeFile)
    {
        // Note: forms will be shown centered to background form
        var frmLastMinute = new TornetecLastMinuteInfoDialog();
        // Cancel is returned unchanged when the file name is empty or the file is missing, because
        // the dialog is then never shown.
        DialogResult dlgResult = DialogResult.Cancel;
        frmLastMinute.btnBack.Enabled = true;
        // At first the box holds the path text itself; it is replaced only when the file is loaded
        // below.
        frmLastMinute.richTextBoxInfo.Text = readMeFile;

        bool showAgain = true;
        while (showAgain)
        {
            // Reset at the start of each pass; only a No in the cancel confirmation sets it again,
            // which shows the same form once more.
            showAgain = false;
            if (!string.IsNullOrEmpty(readMeFile))
            {
                FileInfo lastMinuteFileInfo = new FileInfo(readMeFile);
                if (lastMinuteFileInfo.Exists)
                {
                    // Extension.Equals is an ordinal comparison, so only lower-case .rtf and .txt
                    // are loaded; with any other extension the path text set above stays, and the
                    // dialog is still shown.
                    if (lastMinuteFileInfo.Extension.Equals(".rtf"))
                    {
                        frmLastMinute.richTextBoxInfo.LoadFile(lastMinuteFileInfo.FullName, RichTextBoxStreamType.RichText);
                    }
                    else if (lastMinuteFileInfo.Extension.Equals(".txt"))
                    {
                        frmLastMinute.richTextBoxInfo.LoadFile(lastMinuteFileInfo.FullName, RichTextBoxStreamType.PlainText);
                    }

                    // With exactly one allowed target installation set, the Next button is
                    // relabelled Install, with the ampersand marking the access key.
                    if (1 == TargetInstallationsSets.AllowedTargetInstallationSets.Count)
                    {
                        frmLastMinute.btnNext.Text = "&Install";
                    }

                    // Shown modally over the background form; any result other than Cancel ends
                    // the loop and is returned.
                    dlgResult = frmLastMinute.ShowDialog(BackgroundWindow.BackgroundForm);

                    if (DialogResult.Cancel == dlgResult)
                    {
                        // Cancel must be confirmed: Yes keeps Cancel as the result, while No, the
                        // default button, shows the dialog again.
                        if (DialogResult.No == MessageBoxes.UniversalMessageBox(UserInterface.Forms.Properties.Resources.UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Text,
                            UserInterface.Forms.Properties.Resources.UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Caption,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2))
                        {
                            showAgain = true;
                        }
                    }
                }
            }
        }

        return dlgResult;
    }
}
