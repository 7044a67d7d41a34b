/*
 * Runs three steps of the patch installer, all working on shared static state. One step installs
 * the MSI packages extracted for the current OS. One checks the allowed, inactive and mismatch
 * lists held in torneTecPatch to decide whether patching may go on, warning or stopping through
 * MainResultError, MainResultErrorReported and message boxes that are suppressed under NoGui. One
 * narrows the allowed target list to a single uninstall registry entry.
 * FilterCompatibleInstallations changes AllowedTargetInstallationSets in place, so
 * ProcessTargetInstallationSupportMessages sees the filtered count only when filtering runs first.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.PatchInstaller.CommandLine;
using torneTec.SetupGen.PatchInstaller.UserInterface;
using torneTec.SetupGen.PatchInstaller.UserInterface.Forms;
using torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties;

namespace torneTec.SetupGen.PatchInstaller
{
    public static partial class PatchInstaller
    {
        /// <summary>
        /// Returns true whenever there is nothing to install and also when individual packages
        /// fail, since those failures are only logged. It returns false only when an exception
        /// escapes outside the per-package try, for example while detecting the OS or listing the
        /// folder.
        /// </summary>
        internal static bool InstallGlobalResources()
        {
            // Only the outer catch ever sets this to false.
            bool success = true;
            // A missing extraction directory is treated as "nothing to install" rather than as an
            // error, so the caller still gets true.
            if (TempExtractionDirectory == null || string.IsNullOrEmpty(TempExtractionDirectory.FullName))
            {
                Logger.Instance.LogTraceMessage("Skip installing global resource setups. Reason: Temporary extraction directory is null or empty.");
                return true;
            }

            try
            {
                // Any OS that OsInfo ranks below Win10 takes the Win7 folder, and Win10 or newer
                // keeps Win10. On an older system the path becomes <temp>\GRSetups\Win7.
                string tempOsDirectory = "Win10";
                if (OsInfo.GetOS() < OsInfo.Win10)
                {
                    tempOsDirectory = "Win7";
                }
                string globalResources = Path.Combine(TempExtractionDirectory.FullName, "GRSetups", tempOsDirectory);
                if (!Directory.Exists(globalResources))
                {
                    Logger.Instance.LogTraceMessage("Skip installing global resource setups. Reason: Temporary folder '" + globalResources + "' does not exist.");
                    return true;
                }
                DirectoryInfo di = new DirectoryInfo(globalResources);
                // Only *.msi files directly in that folder are found; subfolders are not searched.
                var installSetups = di.GetFiles("*.msi");
                if (installSetups.Length == 0)
                {
                    Logger.Instance.LogTraceMessage("Skip installing global resource setups. Reason: Temporary folder '" + globalResources + "' does not contain any global resource setups.");
                    return true;
                }
                Logger.Instance.LogTraceMessage("Start installing global resource setups from temporary folder '" + globalResources + "'.");

                // One shared target directory under the 32-bit Common Program Files is passed for
                // every package.
                string programDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup");

                foreach (var installSetup in installSetups)
                {
                    Logger.Instance.LogTraceMessage(string.Format("Start global resource setup '{0}'.", installSetup));
                    // The inner try keeps one failing package from stopping the rest, and success
                    // stays true.
                    try
                    {
                        var logFileResult = MSIHelper.InstallSingleMSIFile(installSetup.FullName, programDirectory, true, null);
                        // The installer's return value is only logged and never inspected, so an
                        // unsuccessful result does not change what this method returns.
                        Logger.Instance.LogTraceMessage(string.Format("Global resource setup '{0}' returns {1}.", installSetup, logFileResult));
                    }
                    catch(Exception e)
                    {
                        Logger.Instance.LogErrorMessage(string.Format("Could not install global resource setup '{0}'. Reason: {1}.", installSetup, e.Message));
                    }
                }
                Logger.Instance.LogInfoMessage("End installing global resource setups from temporary folder '" + globalResources + "'.");
                // success can only be true on this path.
                return success;
            }
            catch (Exception ex)
            {
                // Reached for failures around the loop, not inside it, and turns the result into
                // false.
                Logger.Instance.LogErrorMessage("Could not install global resource setups. Reason: " + ex.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns false to block patching in two cases: there are no allowed targets, or several
        /// exist and Install is an empty non-null string. Otherwise it returns true, possibly after
        /// showing a warning. patchDescription is read only for its PreRelease flag, which picks
        /// the wording.
        /// </summary>
        internal static bool ProcessTargetInstallationSupportMessages(PatchDescription patchDescription)
        {

            string message = string.Empty;




            // The four counts are logged before any decision; all four lists are dereferenced
            // without null checks.
            Logger.Instance.LogTraceMessage(string.Format("Allowed targets: {0}", torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count));
            Logger.Instance.LogTraceMessage(string.Format("Inactive blocked: {0}", torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count));
            Logger.Instance.LogTraceMessage(string.Format("PreRelease Mismatch: {0}", torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count));
            Logger.Instance.LogTraceMessage(string.Format("CreationTimeStamp Mismatch: {0}", torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count));




            // there are no supported targets
            if (torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count == 0)
            {
                // With no allowed target this branch always ends in false, and the text only
                // decides what the user is told.
                Logger.Instance.LogTraceMessage("uc 1");

                // (no prerelease mismatch or no different creation timestamp) and no inactive sets
                if (torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count == 0 &&
                    torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count == 0 &&
                    torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count == 0)
                {
                    Logger.Instance.LogTraceMessage("uc 1.1");

                    // Nothing explains the empty target set, so a generic "no patchable product"
                    // text plus the closing notice is used.
                    message = Resources.NoPatchableProductInstalledError_Text + "\n\n"
                                    + Properties.Resource.torneTec_Setup_will_be_closed_;
                    
                    Logger.Instance.LogErrorMessage(message);

                    MainResultError = true;
                    // The error is always logged; the message box appears only when a GUI is
                    // allowed.
                    if (!MsCmdLineStates.NoGui)
                    {
                        UserInterface.MessageBoxes.UniversalMessageBox(message, Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    // main function well return 'MainResultError'
                    MainResultErrorReported = true;
                    // leave method if no prerelease mismatches, different creation timestamp and no inactive sets are found
                    return false;
                }


                // At least one of the three lists is non-empty here, so at least one of the blocks
                // below builds text.
                Logger.Instance.LogTraceMessage("uc 1.2");
                // there are PreRelease mismatches
                if (torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count > 0)
                {
                    Logger.Instance.LogTraceMessage("uc 1.2.1");
                    // Builds a leading blank line followed by each entry in quotes on its own
                    // line. For entries A and B it yields a newline, "A", newline, "B", newline,
                    // which fills the {0} slot of the resource text.
                    StringBuilder preReleaseMismatches = new StringBuilder();
                    preReleaseMismatches.AppendLine();
                    foreach (var mismatch in torneTecPatch.DataStorePatch.PreReleasesMisMatchList)
                    {
                        preReleaseMismatches.AppendLine("\"" + mismatch + "\"");
                    }

                    string mismatchMessage2 = string.Empty;
                    // The patch's PreRelease flag picks between the Installation and Patch
                    // wordings.
                    if (!patchDescription.SetupInfo.PreRelease)
                    {
                        mismatchMessage2 = string.Format(
                                                    Properties.Resource.PatchInstaller_ManageInstall_PreReleaseInstallation2,
                                                    preReleaseMismatches);
                    }
                    else
                    {
                        mismatchMessage2 = string.Format(
                                                    Properties.Resource.PatchInstaller_ManageInstall_PreReleasePatch2,
                                                    preReleaseMismatches);
                    }
                    // In this branch a single entry uses the "3" variant and several use the "2"
                    // variant.
                    if (torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count == 1)
                    {
                        if (!patchDescription.SetupInfo.PreRelease)
                        {
                            mismatchMessage2 = string.Format(
                                                        Properties.Resource.PatchInstaller_ManageInstall_PreReleaseInstallation3,
                                                        preReleaseMismatches);
                        }
                        else
                        {
                            mismatchMessage2 = string.Format(
                                                        Properties.Resource.PatchInstaller_ManageInstall_PreReleasePatch3,
                                                        preReleaseMismatches);
                        }
                    }

                    // Assigns rather than appends, because this is the first possible contribution
                    // to message.
                    message = mismatchMessage2 ?? "";
                }

                // there are different creation timestamps
                if (torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count > 0)
                {
                    Logger.Instance.LogTraceMessage("uc 1.2.2");
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    foreach (var p in torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList)
                    {
                        sb.AppendLine("\"" + p + "\"");
                    }

                    // Variant "2" is the default for several entries and is replaced by "3" for
                    // exactly one.
                    string missmatchMessage = string.Format(
                                                    Properties.Resource.
                                                        PatchInstaller_DifferentCreationTimeStamp2,
                                                    sb);

                    if (torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count == 1)
                    {
                        missmatchMessage = string.Format(
                                                    Properties.Resource.
                                                        PatchInstaller_DifferentCreationTimeStamp3,
                                                    sb);
                    }
                    // Appended after a blank line; when no pre-release text came first, message
                    // starts with the two line breaks.
                    message = message + "\n\n" + missmatchMessage;
                }

                if (torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count > 0)
                {
                    Logger.Instance.LogTraceMessage("uc 1.2.3");
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    foreach (var p in torneTecPatch.TargetInstallationsSets.InActiveSetsList)
                        sb.AppendLine("\"" + p.TargetArpEntry.InstallLocation + "\"");
                    string missmatchMessage = string.Format(
                                                    Properties.Resource.
                                                        PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Singular,
                                                    sb);
                    // The Singular text covers exactly one inactive set and the Plural text covers
                    // more.
                    if (torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count > 1)
                        missmatchMessage = string.Format(
                                                        Properties.Resource.PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Plural,
                                                        sb);
                    message = message + "\n\n" + missmatchMessage;
                }

                // The closing notice is added only when some explanation was built.
                if (!string.IsNullOrEmpty(message))
                {
                    message = message + "\n\n" + Properties.Resource.torneTec_Setup_will_be_closed_;
                    Logger.Instance.LogErrorMessage(message);
                    MainResultError = true;
                    if (!MsCmdLineStates.NoGui)
                    {
                        UserInterface.MessageBoxes.UniversalMessageBox(message, Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }

                // main function well return 'MainResultError'
                MainResultErrorReported = true;

                // block procedures
                return false;
            }

            // From here on at least one allowed target exists.
            Logger.Instance.LogTraceMessage("uc 2");
            // if more than one product is found (0 or more); ask for /install parameter
            if (torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count > 1)
            {
                Logger.Instance.LogTraceMessage("uc 2.1");
                // Blocking needs Install to be an empty string and not null. A null Install, or
                // any non-empty value, passes on to the warning section.
                if (MsCmdLineStates.Install != null && MsCmdLineStates.Install == string.Empty)
                {
                    // /install is not set

                    message = Properties.Resource.Instance_is_ambiguous;
                    Logger.Instance.LogErrorMessage(message);
                    if (!MsCmdLineStates.NoGui)
                    {
                        UserInterface.MessageBoxes.UniversalMessageBox(message, Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }

                    // This blocking result is an error, unlike the warning path further down.
                    MainResultError = true; // raise error condition

                    // main function well return 'MainResultError'
                    MainResultErrorReported = true;

                    // block procedures
                    return false;
                }

            }

            // Reset so that the warnings below never carry text from the branch above.
            message = string.Empty;
            // guard for 'setup.exe /install 1' ->without other switches
            if (string.IsNullOrEmpty(MsCmdLineStates.Install))
            {

                // we have mismatches due to pre release
                if (torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count > 0)
                {

                    Logger.Instance.LogTraceMessage("uc 2.2.1");
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    foreach (var p in torneTecPatch.DataStorePatch.PreReleasesMisMatchList)
                    {
                        sb.AppendLine("\"" + p + "\"");
                    }

                    // For a single entry the "1" text is used whatever the PreRelease flag is;
                    // only several entries switch to the PreRelease-specific "2" texts.
                    string mismatchMessage2 = string.Format(
                                                Properties.Resource.
                                                    PatchInstaller_ManageInstall_PreRelease1,
                                                sb);
                    if (torneTecPatch.DataStorePatch.PreReleasesMisMatchList.Count > 1)
                    {
                        if (!patchDescription.SetupInfo.PreRelease)
                        {
                            mismatchMessage2 = string.Format(
                                                Properties.Resource.
                                                    PatchInstaller_ManageInstall_PreReleaseInstallation2,
                                                sb);
                        }
                        else
                        {
                            mismatchMessage2 = string.Format(
                                                Properties.Resource.
                                                    PatchInstaller_ManageInstall_PreReleasePatch2,
                                                sb);
                        }
                    }
                    // Assigns rather than appends, as the first possible contribution to message.
                    message = mismatchMessage2 ?? "";
                }

                // there are different creation timestamps
                if (torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count > 0)
                {
                    Logger.Instance.LogTraceMessage("uc 2.2.2");
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    foreach (var p in torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList)
                        sb.AppendLine("\"" + p + "\"");
                    // Variant "1" covers exactly one entry and variant "2" covers several.
                    string missmatchMessage = string.Format(
                                                    Properties.Resource.
                                                        PatchInstaller_DifferentCreationTimeStamp1,
                                                    sb);
                    if (torneTecPatch.DataStorePatch.CreationTimeStampMisMatchList.Count > 1)
                        missmatchMessage = string.Format(
                                                        Properties.Resource.PatchInstaller_DifferentCreationTimeStamp2,
                                                        sb);
                    // Appended after a blank line, so without a pre-release text the message
                    // begins with line breaks.
                    message = message + "\n\n" + missmatchMessage;
                }

                if (torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count > 0)
                {
                    Logger.Instance.LogTraceMessage("uc 2.3");
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    foreach (var p in torneTecPatch.TargetInstallationsSets.InActiveSetsList)
                        sb.AppendLine("\"" + p.TargetArpEntry.InstallLocation + "\"");
                    string missmatchMessage = string.Format(
                                                    Properties.Resource.
                                                        PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Singular,
                                                    sb);
                    // More than one inactive set switches to the Plural text.
                    if (torneTecPatch.TargetInstallationsSets.InActiveSetsList.Count > 1)
                        missmatchMessage = string.Format(
                                                        Properties.Resource.PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Plural,
                                                        sb);
                    message = message + "\n\n" + missmatchMessage;
                }

                // Mismatches here are logged as warnings, and patching continues.
                if (!string.IsNullOrEmpty(message))
                {
                    Logger.Instance.LogWarningMessage(message);

                    // This overwrites any earlier true value, while MainResultErrorReported is
                    // left unchanged.
                    MainResultError = false; // this should be a warning not an error
                    if (!MsCmdLineStates.NoGui)
                    {
                        UserInterface.MessageBoxes.UniversalMessageBox(message, Resources.Title_TornetecPatch, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }

            // Reached both with and without a shown warning, so the caller goes on with patching.
            return true;
        }


        /// <summary>
        /// Filters installation sets.
        /// </summary>
        internal static void FilterCompatibleInstallations(ArpMainEntry arpToPatch)
        {
            // A null entry clears the candidates by installing a new empty list. A support check
            // run afterwards then takes the zero-allowed-targets branch and blocks.
            if (arpToPatch == null)
            {
                Logger.Instance.LogWarningMessage("arpToPatch is null");
                torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets = new List<torneTecPatch.TargetInstallation>();
                return;
            }
            Logger.Instance.LogInfoMessage("Filter: " + arpToPatch.RegistryKeyName);
            // A null or empty list is left as it is, since there is nothing to filter.
            if (torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets != null &&
                torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count > 0)
            {
                // Works on a copy and then clears the original. Adding to a List while enumerating
                // that same list would throw InvalidOperationException, and clearing in place
                // keeps the original list object that other code refers to.
                List<torneTecPatch.TargetInstallation> allowedInstallationSets = new List<torneTecPatch.TargetInstallation>(torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets);
                torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Clear();
                foreach (torneTecPatch.TargetInstallation allowedInstallationSet in allowedInstallationSets)
                {
                    // Registry key names are compared ordinal and case-insensitive, so "Key1" and
                    // "KEY1" match. Every matching entry is kept, including duplicates, and
                    // TargetArpEntry is assumed to be non-null.
                    if (allowedInstallationSet.TargetArpEntry.RegistryKeyName.Equals(arpToPatch.RegistryKeyName, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Instance.LogInfoMessage("Found: " + arpToPatch.RegistryKeyName);
                        torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Add(allowedInstallationSet);
                    }
                }
                // The remaining count is logged. It can be zero when no entry matched, which later
                // leads to the blocking branch of the support check.
                Logger.Instance.LogTraceMessage(string.Format("TargetInstallationsSets.InstSetsAllowedInstallationsList.Count: {0}",
                    torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets.Count));
            }
        }


    }
}
