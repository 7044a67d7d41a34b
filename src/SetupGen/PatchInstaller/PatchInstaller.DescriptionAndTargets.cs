/*
 * Builds the list of installations a patch may update, and provides the dialogs and post-install
 * script runner around that search. GetPatchDescriptionAndFiles either extracts the patch archive
 * from the running executable (install) or reads a stored PatchDescription.xml (uninstall),
 * validates it through ValidateXmlBySchema and parses it. FindAllCompatibleInstallations then
 * checks every main product code of every sub-patch against its ARP registry entry, version range,
 * prerelease flag, cached MSI timestamp and active-set state. It sorts the results into the shared
 * TargetInstallationsSets and DataStorePatch lists. ExecutePostMspAction exports installer
 * properties as DS_ environment variables through SetEnvironmentFromPropertyString and runs a
 * script on a worker task while the UI thread keeps pumping messages. The mode switch in several
 * methods is the CommandLine Uninstall state being non-null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.PatchInstaller.UserInterface;
using torneTec.SetupGen.PatchInstaller.UserInterface.Forms;
using torneTec.SetupGen.PatchInstaller.torneTecPatch;
using torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.PatchInstaller.torneTecPatch.MsiData;

namespace torneTec.SetupGen.PatchInstaller
{
    public static partial class PatchInstaller
    {
        #region methods 

        /// <summary>
        /// Shows the error text in the info dialog with Next hidden and Back shown only on request.
        /// It loops so that a Cancel the user does not confirm in the Yes/No box brings the dialog
        /// back. The return value is the result that ended the loop. For example, Cancel followed
        /// by No shows the dialog again, while Cancel followed by Yes returns Cancel.
        /// </summary>
        internal static DialogResult ShowErrorSummaryDialog(string errorMessage, bool enableBackButton)
        {
            // Starts true so the loop body runs at least once.
            bool showAgain = true;
            TornetecLastMinuteInfoDialog frmLastMinute = new TornetecLastMinuteInfoDialog();
            DialogResult dlgResult = DialogResult.Cancel;
            while (showAgain)
            {
                // Cleared at the top of each pass so that only an unconfirmed Cancel repeats the
                // loop.
                showAgain = false;
                frmLastMinute.btnBack.Enabled = enableBackButton;
                frmLastMinute.btnNext.Enabled = false;
                frmLastMinute.btnBack.Visible = enableBackButton;
                frmLastMinute.btnNext.Visible = false;
                frmLastMinute.lblHeaderTitle.Text = UserInterface.Forms.Properties.Resources.Error_Cannot_install_update;
                frmLastMinute.lblHeaderText.Text = UserInterface.Forms.Properties.Resources.Error_conditions_not_met;
                frmLastMinute.richTextBoxInfo.Text = errorMessage;
                // The dialog is shown modally on this thread, which owns the background window.
                // Its message loop keeps the background window responsive until it closes.
                dlgResult = frmLastMinute.ShowDialog(BackgroundWindow.BackgroundForm);

                // Only Cancel is questioned; any other result, such as the one produced by the
                // Back button, ends the loop at once. Button2 makes No the default answer, so
                // pressing Enter in the message box reopens the dialog.
                if ((DialogResult.Cancel == dlgResult) &&
                    (DialogResult.No == MessageBoxes.UniversalMessageBox(
                        torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties.Resources.UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Text,
                        torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties.Resources.UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Caption,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)))
                {
                    showAgain = true;
                }
            }

            return dlgResult;
        }


        /// <summary>
        /// Reuses the info dialog as a one-button help window. Back and Next are hidden and
        /// disabled, and the Cancel button is relabelled OK, so closing it returns that button's
        /// result. Unlike the error dialog it appears in the taskbar and is centred on the screen.
        /// </summary>
        internal static DialogResult ShowHelpDialog(string title, string helpMessage)
        {
            TornetecLastMinuteInfoDialog frmLastMinute = new TornetecLastMinuteInfoDialog();
            DialogResult dlgResult = DialogResult.Cancel;
            frmLastMinute.ShowInTaskbar = true;
            frmLastMinute.btnBack.Enabled = false;
            frmLastMinute.btnNext.Enabled = false;
            frmLastMinute.btnBack.Visible = false;
            frmLastMinute.btnNext.Visible = false;
            // The ampersand makes Alt+O the keyboard mnemonic for the button.
            frmLastMinute.btnCancel.Text = "&OK";
            frmLastMinute.lblHeaderTitle.Text = title;
            frmLastMinute.lblHeaderText.Text = "Commandline Help";
            frmLastMinute.richTextBoxInfo.Text = helpMessage;
            frmLastMinute.StartPosition = FormStartPosition.CenterScreen;
            // Same pattern as the error dialog: the dialog is shown modally on this thread.
            dlgResult = frmLastMinute.ShowDialog(BackgroundWindow.BackgroundForm);
            // A form shown with ShowDialog is not disposed when it closes, so it is released
            // explicitly once its result has been read.
            frmLastMinute.Dispose();
            return dlgResult;
        }


        /// <summary>
        /// Runs the given script on a thread-pool task while the calling UI thread spins on
        /// Application.DoEvents, so windows keep repainting and responding until the script ends.
        /// Returns false when the path is empty or missing, when exporting the environment fails,
        /// when the script exits with a non-zero code, or when an exception occurs.
        /// </summary>
        internal static bool ExecutePostMspAction(string fileName)
        {
            // Captured by the lambda and written on the worker thread; it is read only after the
            // task has completed.
            bool success = true;
            Task runPostMspAction = Task.Run(() =>
                                                   {
                                                       // An empty or non-existent file name is not executed
                                                       // at all and counts as failure, logged as a warning.
                                                       if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                                                       {
                                                           Logger.Instance.LogTraceMessage("Executing: \"" + fileName + "\"");

                                                           FileInfo fileInfoFilename = new FileInfo(fileName);
                                                           try
                                                           {
                                                               // The installation settings are exported into this
                                                               // process's environment before the script starts, so
                                                               // the child process inherits them. Its result is the
                                                               // method's result unless the script fails or an
                                                               // exception follows.
                                                               success = SetEnvironmentFromPropertyString();

                                                               string procOutput;
                                                               // Any non-zero return from ExecuteCommandEx is taken
                                                               // as failure. This overwrites a true result from the
                                                               // environment export, but not a false one, because
                                                               // it only ever sets false.
                                                               if (Execute.ExecuteCommandEx(fileInfoFilename, "", true, out procOutput) != 0)
                                                               {
                                                                   Logger.Instance.LogErrorMessage("Can't execute post action \"" + fileInfoFilename.FullName + "\".");
                                                                   success = false;
                                                               }

                                                           }
                                                           catch (Exception e)
                                                           {
                                                               // Exceptions from either the environment export or
                                                               // the process start end up here, so the task itself
                                                               // completes without faulting.
                                                               Logger.Instance.LogErrorMessage(
                                                                   string.Format(
                                                                       "Could not execute post action \"{0}\". Reason: \"{1}\".",
                                                                       fileInfoFilename,
                                                                       e.Message));
                                                               Logger.Instance.LogTraceMessage(
                                                                   Logger.Instance.GetFullStackTrace(e));
                                                               success = false;
                                                           }
                                                           finally
                                                           {

                                                               // Runs on both the success and failure paths inside
                                                               // the try, so every started execution gets a
                                                               // matching finish entry in the log.
                                                               Logger.Instance.LogTraceMessage("Finished executing: \"" + fileName + "\"");

                                                           }
                                                       }
                                                       else
                                                       {
                                                           Logger.Instance.LogWarningMessage("Could not excecute PostMspAction!");
                                                           success = false;
                                                       }
                                                   });
            // Polls without sleeping. Each DoEvents call drains the UI message queue of the
            // calling thread, which is why this method must be called from the thread that owns
            // the forms.
            while (!runPostMspAction.IsCompleted) { Application.DoEvents(); }
            return success;
        }

        /// <summary>
        /// Exports installer properties to this process's environment so that child processes
        /// started afterwards inherit them. Each name in the fixed list is resolved by
        /// Parser.GetPropertyFromString against PropertiesFromRegistry and stored as DS_ plus the
        /// name. DS_Install and DS_Uninstall flag the current mode. Returns false only if setting a
        /// variable throws; entries with a null value are merely logged.
        /// </summary>
        internal static bool SetEnvironmentFromPropertyString()
        {
            bool success = true;
            // Dictionary.Add throws on a duplicate key outside any try block. Adding a property
            // name twice to the list, or one whose DS_ form clashes with DS_Install or
            // DS_Uninstall, would abort the method with an exception.
            Dictionary<string, string> envDict = new Dictionary<string, string>();
            List<string> propList = new List<string>();
            propList.Add("MAINPRODUCTCODE");
            propList.Add("ProgramFilesFolder");
            propList.Add("ProgramMenuFolder");
            propList.Add("CommonFilesFolder");
            propList.Add("CommonFiles64Folder");
            propList.Add("CommonAppDataFolder");
            propList.Add("SystemFolder");
            propList.Add("SIMKERNELSERVER");
            propList.Add("SDGCC345_ROOT");
            propList.Add("DSGCC345ROOT");
            propList.Add("MsiSearchPath");
            propList.Add("BSTARGETDIR");
            propList.Add("DSTOOLSDIR");
            propList.Add("DSTARGETDIR");
            propList.Add("DSDOKUTARGET");
            propList.Add("DSSIMKERNELSERVER");
            propList.Add("DSSIMKERNELSERVER2");
            propList.Add("SDGCC345ROOT2");
            propList.Add("SQLSERVER");
            propList.Add("SC_0001");
            propList.Add("SC_0002");
            propList.Add("SC_0003");
            propList.Add("SC_0004");
            propList.Add("SC_0005");
            propList.Add("SC_0006");
            propList.Add("SC_0007");
            propList.Add("SC_0008");
            propList.Add("DSPACEROOT");
            propList.Add("DSGLOBALROOT");
            propList.Add("DSPYTHONTEMP");
            propList.Add("DSPYTHON27ROOT");
            propList.Add("DSPYTHON27ROOT64");
            propList.Add("DSPYTHON36ROOT");
            propList.Add("DSPYTHON38ROOT");
            propList.Add("DSPYTHON39ROOT");
            propList.Add("DSPYTHON311ROOT");
            propList.Add("DSPYTHON312ROOT");
            propList.Add("DSPYTHON314ROOT");
            propList.Add("LICENSEFILE");
            propList.Add("LICENSEFILE_SKIPPED");
            // Exactly one flag is "1" and the other is empty, which removes it from the
            // environment. In uninstall mode, for example, DS_Uninstall becomes "1" and any
            // DS_Install inherited by this process is deleted.
            if (torneTec.SetupGen.PatchInstaller.CommandLine.MsCmdLineStates.Uninstall != null)
            {
                envDict.Add("DS_Uninstall", "1");
                envDict.Add("DS_Install", string.Empty);
            }
            else
            {
                envDict.Add("DS_Install", "1");
                envDict.Add("DS_Uninstall", string.Empty);
            }
            foreach (string prop in propList)
            {
                if (!string.IsNullOrEmpty(prop))
                {
                    string propVal = string.Empty;
                    propVal = Parser.GetPropertyFromString(prop, PropertiesFromRegistry);
                    // A null result means the property was not found. No entry is added, so a DS_
                    // variable of that name already in the process environment is left untouched
                    // rather than cleared. For example, a found MAINPRODUCTCODE becomes
                    // DS_MAINPRODUCTCODE.
                    if (propVal != null)
                    {
                        envDict.Add("DS_" + prop, propVal);
                    }
                }
            }
            
            // Second pass, kept separate so that one failing variable is logged and skipped while
            // the remaining ones are still set.
            foreach (KeyValuePair<string, string> entry in envDict)
            {
                try
                {
                    if (string.IsNullOrEmpty(entry.Key))
                    {
                        Logger.Instance.LogErrorMessage("Could not set EnvironmentVariable! Reason: The EnvironmentVariable name is null or empty.");
                    }
                    else if (entry.Value == null)
                    {
                        Logger.Instance.LogErrorMessage("Could not set EnvironmentVariable: \"" + entry.Key + "\"! Reason: The value is null.");
                    }
                    else
                    {
                        // Environment.SetEnvironmentVariable deletes a variable when given an
                        // empty string, so empty values act as removals rather than empty
                        // assignments.
                        if (string.IsNullOrEmpty(entry.Value))
                        {
                            Logger.Instance.LogInfoMessage("The EnvironmentVariable: \"" + entry.Key + "\" will be deleted from this process. Reason: The value is empty.");
                        }
                        // The Process target changes only this process's environment block and
                        // what later child processes inherit; the user and machine environments
                        // are not touched.
                        Environment.SetEnvironmentVariable(entry.Key, entry.Value, EnvironmentVariableTarget.Process);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.LogErrorMessage("Could not set EnvironmentVariable: \"" + entry.Key + "\"");
                    Logger.Instance.LogErrorMessage("Reason: \"" + e.Message + "\"");
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads a named value from the ARP entry's already loaded Values dictionary rather than
        /// from the registry directly. It returns the data only for a non-empty REG_SZ value. A
        /// missing value, any other kind (including REG_EXPAND_SZ), null or empty data, a missing
        /// registry key or an exception all produce an empty string.
        /// </summary>
        internal static string GetValueDataFromProductArp(ArpMainEntry arpMainEntry, string valueName)
        {
            string valueData = string.Empty;
            if (arpMainEntry.RegKeyExists)
            {
                try
                {
                    RegistryData registryData;
                    // The short-circuit order matters: the cast to string is reached only after
                    // the kind check has confirmed a String value, so the cast cannot fail on
                    // other data types.
                    if ((!arpMainEntry.Values.TryGetValue(valueName, out registryData)) ||
                        (RegistryValueKind.String != registryData.kind) ||
                        (registryData.data == null) ||
                        (((string)(registryData.data)).Length == 0))
                    {
                        valueData = string.Empty;
                        // The warning formats the entry object itself, not the value name that was
                        // looked up.
                        Logger.Instance.LogWarningMessage(string.Format("No value String found for installation \"{0}\"", arpMainEntry));
                    }
                    else
                    {
                        valueData = (string)registryData.data;
                    }
                }
                catch (Exception)
                {
                    valueData = string.Empty;
                    Logger.Instance.LogWarningMessage("Could not read value data from Registry value: \"" + valueName + "\"");

                }
            }
            else
            {
                Logger.Instance.LogWarningMessage("Can't find registry key: \"" + arpMainEntry.RegistryKeyName + "\" to read value data for main Product.");
            }

            // Logged on every path, so an empty result still leaves a trace showing which value
            // was requested.
            Logger.Instance.LogTraceMessage("PropertiesFromRegistry name: <" + valueName + ">, value: <" + valueData + ">");
            return valueData;
        }

        /// <summary>
        /// Prepares the patch description in tempDirectory, which must be non-null and must exist;
        /// otherwise the method throws. A missing stored file in uninstall mode, or a failed
        /// extraction, returns null without setting MainResultError. A failed schema validation or
        /// parse also returns null, but sets MainResultError.
        /// </summary>
        internal static PatchDescription GetPatchDescriptionAndFiles(DirectoryInfo tempDirectory)
        {
            if (tempDirectory == null)
            {
                Logger.Instance.LogFatalMessage("Parameter tempDirectory must not be null.");
                throw new ArgumentNullException("tempDirectory", "Parameter tempDirectory must not be null.");
            }
            if (!tempDirectory.Exists)
            {
                Logger.Instance.LogFatalMessage("The temporary folder \"" + tempDirectory.FullName + "\" does not exist.");
                throw new InvalidOperationException("The temporary folder \"" + tempDirectory.FullName + "\" does not exist.");
            }

            PatchDescription patchDescription = null;
            string tempPatchDescriptionPath = string.Empty;

            // In uninstall mode nothing is extracted; the description is expected to have been
            // left in the directory earlier.
            if (torneTec.SetupGen.PatchInstaller.CommandLine.MsCmdLineStates.Uninstall != null)
            {
                tempPatchDescriptionPath = Filesystem.EndWithPathSeperator(tempDirectory.ToString()) + "PatchDescription.xml";
                Logger.Instance.LogTraceMessage("Reading local settings for Uninstall from: \"" + tempPatchDescriptionPath + "\"");

                if (!File.Exists(tempPatchDescriptionPath))
                {
                    Logger.Instance.LogErrorMessage("Could not find \"" + tempPatchDescriptionPath + "\".");
                    return (null);
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage(string.Format("Extracting patch data to directory \"{0}\".", tempDirectory));

                // The patch archive is read from the running executable's own file and unpacked
                // into the temporary directory, which must therefore be writable.
                if (!torneTec.SetupGen.PatchInstaller.torneTecPatch.PatchArchive.ExtractAndUnpackPatchArchive(new FileInfo(Application.ExecutablePath), tempDirectory))
                {
                    Logger.Instance.LogErrorMessage("Error extracting the patch files to \"" + tempDirectory.FullName + "\".");
                    return (null);
                }

                tempPatchDescriptionPath = Filesystem.EndWithPathSeperator(tempDirectory.FullName) + "PatchDescription.xml";
            }

            FileInfo patchDescriptionFileInfo = new FileInfo(tempPatchDescriptionPath);

            Logger.Instance.LogTraceMessage("Extracting the patch description from the PatchInfo file: \"" + tempPatchDescriptionPath + "\".");

            Logger.Instance.LogTraceMessage("Validating PatchDescription file: \"" + tempPatchDescriptionPath + "\".");
            // The schema text comes from a string resource. Parsing happens only after validation
            // has passed, so FromXmlFile never sees a file that failed the schema.
            if (ValidateXmlBySchema(tempPatchDescriptionPath, UserInterface.Forms.Properties.Resources.PatchDescription))
            {
                Logger.Instance.LogTraceMessage("Validating PatchDescription file passed.");
                // The temporary directory is passed along as well as the file, presumably as the
                // base for the files named inside the description.
                patchDescription = PatchDescription.FromXmlFile(patchDescriptionFileInfo, tempDirectory);

                if (patchDescription != null)
                {
                    Logger.Instance.LogTraceMessage("Extracted the patch description for patch: \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");
                }
                else
                {
                    Logger.Instance.LogErrorMessage("Could not extract the patch description from the PatchInfo file: \"" + tempPatchDescriptionPath + "\".");
                    MainResultError = true;
                }
            }
            else
            {
                Logger.Instance.LogErrorMessage("Validating PatchDescription file failed!");
                MainResultError = true;
            }

            return patchDescription;
        }

        /// <summary>
        /// Returns false when the file is missing, the schema text is empty, or any step throws.
        /// Because the reader settings carry a schema but no event handler, a schema violation
        /// raises XmlSchemaValidationException while Load reads the file, and the catch turns that
        /// into false.
        /// </summary>
        internal static bool ValidateXmlBySchema(string xmlFileToValidate, string shemaResource)
        {
            bool success = true;
            if (File.Exists(xmlFileToValidate) && !string.IsNullOrEmpty(shemaResource))
            {
                try
                {
                    XmlReaderSettings xmlSetting = new XmlReaderSettings();
                    XmlReader schemaReader = XmlReader.Create(new StringReader(shemaResource));
                    // A null target namespace tells the schema set to use the targetNamespace
                    // declared inside the schema itself.
                    xmlSetting.Schemas.Add(null, schemaReader);
                    xmlSetting.ValidationType = ValidationType.Schema;
                    XmlReader documentReader = XmlReader.Create(xmlFileToValidate, xmlSetting);
                    XmlDocument document = new XmlDocument();
                    document.Load(documentReader);
                    System.Xml.Schema.ValidationEventHandler eventHandler = new System.Xml.Schema.ValidationEventHandler(ValidationEventHandler);
                    // This second pass reports through ValidationEventHandler, which only logs.
                    // Findings from it therefore never change the return value.
                    document.Validate(eventHandler);
                    schemaReader.Close();
                    documentReader.Close();
                }
                catch (Exception e)
                {
                    Logger.Instance.LogErrorMessage("XML validation failed: " + e.Message);
                    success = false;
                }
            }
            else
            {
                // Both causes are checked and logged independently, so when the file and the
                // schema are both missing, two reasons are written.
                success = false;
                Logger.Instance.LogWarningMessage("Can't validate Reason(s):");
                if (string.IsNullOrEmpty(shemaResource))
                {
                    Logger.Instance.LogWarningMessage("Validation shema not found!");
                }
                if (!File.Exists(xmlFileToValidate))
                {
                    Logger.Instance.LogWarningMessage("XML file to validate not found!");
                }
            }

            return success;
        }

        /// <summary>
        /// Logs only Error-severity events, as warnings; Warning-severity events are dropped. The
        /// handler does not throw, so validation continues past each reported error.
        /// </summary>
        internal static void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                Logger.Instance.LogWarningMessage("Error: " + e.Message);
            }


        }
        /// <summary>
        /// Accepts either a product code GUID or a directory. Text that parses as a Guid is looked
        /// up directly as an ARP entry; anything else goes to FindMainProductForDirectory. Returns
        /// null when no entry is found or its registry key does not exist. Lookup exceptions are
        /// logged and treated as not found.
        /// </summary>
        internal static ArpMainEntry FindInstalledProduct(string productDescription, PatchDescription patchDescription)
        {
            if (string.IsNullOrEmpty(productDescription))
            {
                Logger.Instance.LogFatalMessage("Parameter productDescription must not be empty.");
                throw new ArgumentNullException("productDescription", "Parameter productDescription must not be empty.");
            }


            // patchDescription is dereferenced here, so it must be non-null even when the lookup
            // will use a GUID.
            Logger.Instance.LogTraceMessage("Searching product \"" + productDescription + "\" that is compatible with update: \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");

            Guid guid;
            string cultureAgnosticString;
            try
            {
                guid = new Guid(productDescription);
                // The Guid constructor accepts several input forms, such as hyphenated, braced or
                // plain hex digits. Format "B" plus ToUpper normalises all of them to the braced
                // upper-case form used for the ARP lookup.
                cultureAgnosticString = guid.ToString("B").ToUpper();
            }
            catch (Exception)
            {
                // Every parse failure, not only a format error, sends the input to the directory
                // search below.
                cultureAgnosticString = null;
            }

            ArpMainEntry arpMainEntry;
            if (!string.IsNullOrEmpty(cultureAgnosticString))
            {
                Logger.Instance.LogTraceMessage("The product description string contains a MainProductCode guid: \"{0}\". Get the ARP entry.", cultureAgnosticString);
                try
                {
                    arpMainEntry = ArpMainEntryHelper.GetArpMainEntry(cultureAgnosticString);
                }
                catch (Exception e)
                {
                    Logger.Instance.LogWarningMessage("Can't find an ARP entry for product \"" + cultureAgnosticString + "\". Reason: " + e.Message);
                    Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(e));
                    arpMainEntry = null;
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("The product description string contains a directory: Searching the corresponding ARP entry.");
                arpMainEntry = FindMainProductForDirectory(productDescription, patchDescription);
            }


            // An entry whose registry key is missing is treated exactly like no entry at all.
            if (arpMainEntry == null || arpMainEntry.RegKeyExists == false)
            {
                Logger.Instance.LogWarningMessage("No installed product found for product description string \"" + productDescription + "\".");
                return null;
            }
            Logger.Instance.LogTraceMessage("Found installed product \"" + arpMainEntry.RegistryKeyName + "\".");

            return arpMainEntry;
        }

        /// <summary>
        /// Counts the main product codes whose ARP registry key exists, across all sub-patches. A
        /// product listed under two sub-patches is counted twice. There is no try block here, so
        /// exceptions from GetArpMainEntry propagate to the caller, unlike in
        /// FindAllCompatibleInstallations.
        /// </summary>
        public static int FindAnyTargetInstallation(PatchDescription patchDescription)
        {
            int foundAnyTargetInstallation = 0;

            foreach (PatchDescriptionPatch patch in patchDescription.Patch)
            {
                foreach (PatchDescriptionPatchMainProductCode mainProductCode in patch.MainProductCode)
                {

                    Logger.Instance.LogTraceMessage("Check, if product \"" + mainProductCode.MainProductCode + "\" is installed.");


                    if (ArpMainEntryHelper.GetArpMainEntry(mainProductCode.MainProductCode.ToUpper()).RegKeyExists)
                    {
                        Logger.Instance.LogTraceMessage("Product \"" + mainProductCode.MainProductCode + "\" is installed.");
                        foundAnyTargetInstallation++;
                    }
                }
            }
            return foundAnyTargetInstallation;
        }
        /// <summary>
        /// Resets the shared result lists, then classifies each installed main product of each
        /// sub-patch. Allowed active targets go to AllowedTargetInstallationSets with
        /// SelectedToUpdate true, and inactive or undeterminable ones go to InActiveSetsList with
        /// false. Prerelease and timestamp mismatches go to DataStorePatch lists. Products that are
        /// not installed, out of range, without a local package or failing with an exception are
        /// only logged.
        /// </summary>
        internal static void FindAllCompatibleInstallations(PatchDescription patchDescription)
        {

            Logger.Instance.LogTraceMessage("Searching all installed products that can be updated with: \"" + patchDescription.PatchVersion.MainPatchGuid + "\", version \"" + patchDescription.PatchVersion.MainPatchVersion + "\".");
            // The lists are cleared in place rather than replaced, so other code holding
            // references to them sees the reset. A null list stays null here.
            if (TargetInstallationsSets.AllowedTargetInstallationSets != null && TargetInstallationsSets.AllowedTargetInstallationSets.Count > 0)
            {
                TargetInstallationsSets.AllowedTargetInstallationSets.Clear();
            }
            if (TargetInstallationsSets.InActiveSetsList != null && TargetInstallationsSets.InActiveSetsList.Count > 0)
            {
                TargetInstallationsSets.InActiveSetsList.Clear();
            }
            if (DataStorePatch.PreReleasesMisMatchList != null && DataStorePatch.PreReleasesMisMatchList.Count > 0)
            {
                DataStorePatch.PreReleasesMisMatchList.Clear();
            }
            if (DataStorePatch.CreationTimeStampMisMatchList != null && DataStorePatch.CreationTimeStampMisMatchList.Count > 0)
            {
                DataStorePatch.CreationTimeStampMisMatchList.Clear();
            }

            foreach (PatchDescriptionPatch patch in patchDescription.Patch)
            {

                foreach (PatchDescriptionPatchMainProductCode mainProductCode in patch.MainProductCode)
                {
                    try
                    {
                        Logger.Instance.LogTraceMessage("Check if product \"" + mainProductCode.MainProductCode + "\" is installed.");
                        // Product codes are upper-cased before the lookup, matching the
                        // normalisation used in FindInstalledProduct.
                        ArpMainEntry arpMainEntry = ArpMainEntryHelper.GetArpMainEntry(mainProductCode.MainProductCode.ToUpper());

                        if (!arpMainEntry.RegKeyExists)
                        {
                            Logger.Instance.LogTraceMessage("Product \"" + mainProductCode.MainProductCode + "\" is not installed.");
                            continue;
                        }
                        // Only the first installed MSI product code is used for both the version
                        // and the local package. An empty list throws here, and the outer catch
                        // then skips this product.
                        string msiProductCode = arpMainEntry.InstalledMsiProductCodes[0];
                        Logger.Instance.LogTraceMessage("FindAllCompatibleInstallations: Checking version info of installed msi-productcode: \"" + msiProductCode + "\".");
                        string installedVersionString = ArpMainEntryHelper.GetInstalledProductVersion(msiProductCode);
                        MsiVersion installedVersion;
                        if (!string.IsNullOrEmpty(installedVersionString))
                        {
                            Logger.Instance.LogTraceMessage("Verionstring is: <" + installedVersionString + ">");
                            installedVersion = new MsiVersion(installedVersionString);
                            Logger.Instance.LogTraceMessage("Found INSTALLPROPERTY_VERSIONSTRING from MSI <" + msiProductCode + ">: " + installedVersion.ToString());
                        }
                        else
                        {
                            Logger.Instance.LogWarningMessage("Could not find installed INSTALLPROPERTY_VERSIONSTRING.");
                            installedVersion = new MsiVersion("0.0.0.0");
                        }

                        MsiVersion patchMinVersion;
                        MsiVersion patchMaxVersion;

                        // The min and max versions belong to the sub-patch, so an unparsable value
                        // skips every product of that sub-patch in turn, each with its own log
                        // entry.
                        try
                        {
                            patchMinVersion = new MsiVersion(patch.MainProductVersion.MinVersion);
                            patchMaxVersion = new MsiVersion(patch.MainProductVersion.MaxVersion);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.LogErrorMessage("No valid min \"" + patch.MainProductVersion.MinVersion + "\" or max \"" + patch.MainProductVersion.MaxVersion + "\" version info found in sub-patch of patch \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");
                            Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(e));
                            continue;
                        }

                        Logger.Instance.LogTraceMessage("Comparing installed version \"" + installedVersion.ToString() + "\" with minimum required version \"" + patchMinVersion.ToString() + "\" and maximum allowed version \"" + patchMaxVersion.ToString() + "\".");

                        string message = string.Empty;
                        if (VersionIsInRange(installedVersion, patchMinVersion, patchMaxVersion))
                        {
                            string setupXmlPath = string.Empty;
                            string uninstallString = arpMainEntry.UninstallString;
                            // SetupInfo.xml is expected in the folder that contains
                            // BootStrapper.exe in the uninstall command. For example,
                            // C:\Prod\Setup\BootStrapper.exe /uninstall gives
                            // C:\Prod\Setup\SetupInfo.xml. If the name is absent, IndexOf returns
                            // -1 and Substring throws, so the outer catch skips the product.
                            int bootStrapperPos = uninstallString.IndexOf("BootStrapper.exe", StringComparison.OrdinalIgnoreCase);
                            setupXmlPath = Path.Combine(uninstallString.Substring(0, bootStrapperPos), "SetupInfo.xml");

                            Logger.Instance.LogTraceMessage("SetupInfo.xml: " + setupXmlPath);

                            // The installation and the patch must agree on prerelease status. "1"
                            // marks a prerelease installation, and an empty or "0" value marks a
                            // regular one. Any other value passes both checks, and the
                            // installation stays a candidate.
                            string preRelease = GetAttributeInfoFromXml(setupXmlPath, "PreRelease");
                            if (!string.IsNullOrEmpty(preRelease) && preRelease.Equals("1", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!patchDescription.SetupInfo.PreRelease)
                                {
                                    DataStorePatch.PreReleasesMisMatchList.Add(arpMainEntry.InstallLocation);
                                    Logger.Instance.LogWarningMessage("The prerelease installation at \"" + arpMainEntry.InstallLocation + "\" is not supported by this regular release update. torneTec Setup will ignore the installation.");
                                    continue;
                                }
                            }
                            else if (string.IsNullOrEmpty(preRelease) || preRelease.Equals("0", StringComparison.OrdinalIgnoreCase))
                            {
                                if (patchDescription.SetupInfo.PreRelease)
                                {
                                    DataStorePatch.PreReleasesMisMatchList.Add(arpMainEntry.InstallLocation);
                                    Logger.Instance.LogWarningMessage("The regular release installation at \"" + arpMainEntry.InstallLocation + "\" is not supported by this prerelease update. torneTec Setup will ignore the installation.");
                                    continue;
                                }
                            }
                            Logger.Instance.LogInfoMessage("Searching local package: of " + msiProductCode + "...");
                            string localPackage = string.Empty;
                            try
                            {
                                // The local package is the cached copy of the installed MSI.
                                // Without it the product is dropped and added to no list at all.
                                localPackage = SetupGenMsiHelper.GetLocalPackagePath(msiProductCode);
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.LogWarningMessage("Could not find local package: of " + msiProductCode + ". Reason: " + e.Message);
                                localPackage = string.Empty;
                            }
                            if (string.IsNullOrEmpty(localPackage))
                            {
                                Logger.Instance.LogInfoMessage("Local package: of " + msiProductCode + " not found. torneTec Setup will ignore the installation.");
                                continue;
                            }
                            Logger.Instance.LogInfoMessage("Local package: of " + msiProductCode + " is <" + localPackage + ">");
                            MsiData msiData = new MsiData();
                            Dictionary<string, string> msiPropertyList = new Dictionary<string, string>();
                            msiPropertyList = msiData.ReadAllPropertiesFromMsiFilePropertyTable(localPackage);
                            // The timestamp check applies only when both the cached MSI property
                            // table and the patch description carry a value. The comparison
                            // ignores case, and a mismatch records the install location and skips
                            // the product.
                            if (msiPropertyList.ContainsKey("CreationTimestamp"))
                            {
                                if (!string.IsNullOrEmpty(patchDescription.SetupInfo.CreationTimeStamp))
                                {
                                    string creationTimeStamp = msiPropertyList["CreationTimestamp"];
                                    if (!patchDescription.SetupInfo.CreationTimeStamp.Equals(creationTimeStamp, StringComparison.OrdinalIgnoreCase))
                                    {
                                        DataStorePatch.CreationTimeStampMisMatchList.Add(arpMainEntry.InstallLocation);
                                        Logger.Instance.LogWarningMessage("The product installation at \"" + arpMainEntry.InstallLocation + "\" CreationTimeStamp: '" + creationTimeStamp + "' does not match CreationTimeStamp: '" + patchDescription.SetupInfo.CreationTimeStamp + "'. torneTec Setup will ignore the installation.");
                                        continue;
                                    }
                                }
                            }
                            // When AllowPatchInactiveSetup is set, the short-circuit skips
                            // IsActiveSet entirely, so every remaining candidate becomes an
                            // allowed target and message stays empty.
                            if (patchDescription.PatchVersion.AllowPatchInactiveSetup || ArpMainEntryHelper.IsActiveSet(arpMainEntry.InstallLocation, out message))
                            {
                                Logger.Instance.LogTraceMessage("Product \"" + arpMainEntry.RegistryKeyName + "\" can be updated with: \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");

                                TargetInstallation targetInstallation = new TargetInstallation();
                                targetInstallation.TargetArpEntry = arpMainEntry;
                                targetInstallation.TargetPatchDescription = patch;
                                targetInstallation.SelectedToUpdate = true;
                                if (TargetInstallationsSets.AllowedTargetInstallationSets != null)
                                {
                                    TargetInstallationsSets.AllowedTargetInstallationSets.Add(targetInstallation);
                                }
                                else
                                {
                                    Logger.Instance.LogErrorMessage("Coud not add Installation to InstSetsList!");
                                }
                            }

                            else
                            {
                                // Recorded but deselected. A non-empty message means the active
                                // state could not be determined, rather than that the set was
                                // found to be inactive.
                                TargetInstallation targetInstallation = new TargetInstallation();
                                targetInstallation.TargetArpEntry = arpMainEntry;
                                targetInstallation.TargetPatchDescription = patch;
                                targetInstallation.SelectedToUpdate = false;
                                TargetInstallationsSets.InActiveSetsList.Add(targetInstallation);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    Logger.Instance.LogErrorMessage("Could not get IsActive information from installation in: " + arpMainEntry.InstallLocation);
                                    Logger.Instance.LogErrorMessage("Reason: {0}", message);
                                }
                                else
                                {
                                    Logger.Instance.LogTraceMessage("Product \"" + arpMainEntry.InstallLocation + "\" is an inactive set and will be ignored.");
                                }
                            }
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("Product \"" + arpMainEntry.RegistryKeyName + "\" has wrong version number and can not be updated with: \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");

                        }
                    }
                    catch (Exception e)
                    {

                        // Any failure for one product is logged at trace level only, and the
                        // search moves on to the next product code.
                        Logger.Instance.LogTraceMessage("Could not get an ArpMainEntry object for product \"" + mainProductCode.MainProductCode + "\". Reason: " + e.Message);
                        Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(e));
                        Logger.Instance.LogTraceMessage("Continuing with next product.");

                        continue;
                    }
                }
            }
            // AllowedTargetInstallationSets is read here without a null check, unlike the guarded
            // Add above, so it must not be null once the search finishes.
            Logger.Instance.LogTraceMessage(string.Format("Found \"{0}\" product(s) that can be updated.", TargetInstallationsSets.AllowedTargetInstallationSets.Count));
        }
        #endregion
    }
}
