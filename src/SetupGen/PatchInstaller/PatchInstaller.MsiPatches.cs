/*
 * Selects, installs, registers and removes MSI patches for an installed main product that is
 * described by an ARP entry. FindPatchToInstall picks the first sub-patch whose main product code
 * and version range, checked by VersionIsInRange, fit the installed product. InstallPatch then
 * applies that sub-patch's .msp files inside one MSI transaction and returns the
 * product-code/patch-GUID pairs it applied, which CreateArpPatchEntry passes on when it builds the
 * ARP patch entry. Uninstall reads the recorded pairs back from that entry and hands them to
 * UninstallPatches, which removes them in reverse order inside its own transaction. The static
 * PropertiesFromRegistry is written by InstallPatch and read by UninstallPatches, and both methods
 * OR every restart flag into MainResultRebootNeeded.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;

using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PatchInstaller.CommandLine;
using torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper;
using torneTec.SetupGen.PatchInstaller.UserInterface;


#endregion

namespace torneTec.SetupGen.PatchInstaller
{
    /// <summary>
    /// The main entry point.
    /// </summary>
    public static partial class PatchInstaller
    {

        #region Public Methods

        /// <summary>
        /// Returns the first sub-patch, in the order of patchDescription.Patch, that lists the
        /// product's registry key name as a main product code and whose version range contains the
        /// installed version. It returns null when nothing matches or when any exception escapes
        /// the search. Only the version of the first entry in InstalledMsiProductCodes is checked,
        /// whichever main product code matched.
        /// </summary>
        internal static PatchDescriptionPatch FindPatchToInstall(PatchDescription patchDescription, ArpMainEntry mainProductToPatch)
        {
            // --- null checks
            if (patchDescription == null)
            {
                Logger.Instance.LogFatalMessage("FindPatchToInstall: Parameter patchDescription must not be null.");
                throw new ArgumentNullException("patchDescription", "Parameter patchDescription must not be null.");
            }

            if (mainProductToPatch == null)
            {
                Logger.Instance.LogFatalMessage("FindPatchToInstall: Parameter mainProductToPatch must not be null.");
                throw new ArgumentNullException("mainProductToPatch", "Parameter mainProductToPatch must not be null.");
            }
            // ---

            Logger.Instance.LogTraceMessage("FindPatchToInstall: Find a sub-patch which has matching min and max version info for the installed product \"{0}\".", mainProductToPatch.RegistryKeyName);

            // iterate over all available sub-patches in the current patch
            // and find one which matches the installed main-product
            try
            {
                // The outer loop walks the sub-patches and the inner loop walks each sub-patch's
                // main product codes. The first fit returns at once, so later sub-patches are
                // never looked at.
                foreach (PatchDescriptionPatch patchDescriptionPatch in patchDescription.Patch)
                {
                    foreach (PatchDescriptionPatchMainProductCode code in patchDescriptionPatch.MainProductCode)
                    {
                        // The match is made against the ARP main entry's registry key name, not
                        // against an MSI product code, and the comparison ignores case.
                        if (code.MainProductCode.ToUpper().Equals(mainProductToPatch.RegistryKeyName, StringComparison.OrdinalIgnoreCase))
                        {
                            // If InstalledMsiProductCodes is empty, this index throws, and the
                            // outer catch logs it and returns null for the whole search.
                            string productCode = mainProductToPatch.InstalledMsiProductCodes[0];

                            // get the version
                            Logger.Instance.LogTraceMessage($"FindPatchToInstall: Checking version info of installed msi-productcode: \"{productCode}\".");
                            string installedVersion = ArpMainEntryHelper.GetInstalledProductVersion(productCode);

                            MsiVersion mainProductVersion;
                            if (!string.IsNullOrEmpty(installedVersion))
                            {
                                Logger.Instance.LogTraceMessage($"FindPatchToInstall: Verionstring is: <{installedVersion}>");
                                mainProductVersion = new MsiVersion(installedVersion);
                                Logger.Instance.LogTraceMessage($"FindPatchToInstall: Found INSTALLPROPERTY_VERSIONSTRING from MSI <{productCode}>: {mainProductVersion}");
                            }
                            else
                            {
                                Logger.Instance.LogWarningMessage("FindPatchToInstall: Could not find installed INSTALLPROPERTY_VERSIONSTRING.");
                                // With no readable version, the product is treated as 0.0.0.0. It
                                // then passes the range check below only when the sub-patch
                                // minimum does not exceed 0.0.0.0.
                                mainProductVersion = new MsiVersion("0.0.0.0");
                            }

                            // Check if this version is within the valid range.
                            MsiVersion mainProductVersionMin;
                            MsiVersion mainProductVersionMax;
                            // If MsiVersion cannot parse the min or max, only this main product
                            // code entry is skipped, through continue. The search goes on with the
                            // next code or sub-patch instead of failing.
                            try
                            {
                                mainProductVersionMin = new MsiVersion(patchDescriptionPatch.MainProductVersion.MinVersion);
                                mainProductVersionMax = new MsiVersion(patchDescriptionPatch.MainProductVersion.MaxVersion);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.LogErrorMessage("FindPatchToInstall: No valid min \"{0}\" or max \"{1}\" version info found in sub-patch of patch \"{2}\".",
                                                                patchDescriptionPatch.MainProductVersion.MinVersion,
                                                                patchDescriptionPatch.MainProductVersion.MaxVersion,
                                                                patchDescription.PatchVersion.MainPatchGuid);
                                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                                continue;
                            }

                            Logger.Instance.LogTraceMessage("FindPatchToInstall: Comparing found version \"{0}\" with minimum required version \"{1}\" and maximum allowed version \"{2}\".", mainProductVersion, mainProductVersionMin, mainProductVersionMax);

                            if (VersionIsInRange(mainProductVersion, mainProductVersionMin, mainProductVersionMax))
                            {
                                Logger.Instance.LogTraceMessage("FindPatchToInstall: Found matching sub-patch.");
                                return patchDescriptionPatch;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the loops, including a failing version lookup, ends the
                // search with null rather than trying later sub-patches.
                Logger.Instance.LogErrorMessage("FindPatchToInstall: Error \"{0}\" while searching for applicable sub-patch for product \"{1}\".", ex.Message, mainProductToPatch.RegistryKeyName);
                Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(ex));
                return null;
            }

            // Reached only when no sub-patch matched. The caller gets the same null as in the
            // error case.
            Logger.Instance.LogErrorMessage("FindPatchToInstall: No applicable sub-patch found for product \"{0}\".", mainProductToPatch.RegistryKeyName);
            return null;
        }

        internal static bool VersionIsInRange(MsiVersion mainProductVersion, MsiVersion minVersion, MsiVersion maxVersion)
        {
            // --- null checks
            if (null == mainProductVersion)
            {
                Logger.Instance.LogFatalMessage("Parameter mainProductVersion must not be null.");
                throw new ArgumentNullException("mainProductVersion", "Parameter mainProductVersion must not be null.");
            }

            if (null == minVersion)
            {
                Logger.Instance.LogFatalMessage("Parameter minVersion must not be null.");
                throw new ArgumentNullException("minVersion", "Parameter minVersion must not be null.");
            }

            if (null == maxVersion)
            {
                Logger.Instance.LogFatalMessage("Parameter maxVersion must not be null.");
                throw new ArgumentNullException("maxVersion", "Parameter maxVersion must not be null.");
            }
            // ---

            Logger.Instance.LogTraceMessage("Checking version \"{0}\" against min version \"{1}\" and max version \"{2}\".", mainProductVersion, minVersion, maxVersion);
            if (mainProductVersion < minVersion)
            {
                Logger.Instance.LogTraceMessage("Version \"{0}\" is to small.", mainProductVersion);
                return false;
            }

            if (mainProductVersion >= maxVersion)
            {
                Logger.Instance.LogTraceMessage("Version \"{0}\" is to big.", mainProductVersion);
                return false;
            }

            Logger.Instance.LogTraceMessage("Version \"{0}\" is in range.", mainProductVersion);
            return true;
        }

        /// <summary>
        /// Installs the patch.
        /// </summary>
        /// <param name="patchToUse">The patch to use.</param>
        /// <param name="msiPatchFilesOnDisk">The msi patch files on disk.</param>
        /// <param name="mainProductToPatch">The main product to patch.</param>
        /// <returns>The installed MSI patch codes if the patch could be installed successfully, otherwise <code>null</code>.</returns>
        internal static List<MsiProductCodePatchGuidPair> InstallPatch(PatchDescriptionPatch patchToUse, PatchInfoMsiPatchFileList msiPatchFilesOnDisk, ArpMainEntry mainProductToPatch)
        {
            // --- Check null arguments
            if (patchToUse == null)
            {
                Logger.Instance.LogFatalMessage("Parameter patchDescriptionPatch must not be null.");
                throw new ArgumentNullException("patchToUse", "Parameter patchDescriptionPatch must not be null.");
            }

            // An empty file map is rejected just like null, with ArgumentNullException, before any
            // MSI state is changed.
            if (msiPatchFilesOnDisk == null || msiPatchFilesOnDisk.Count == 0)
            {
                Logger.Instance.LogFatalMessage("Parameter msiPatchFilesOnDisk must not be empty.");
                throw new ArgumentNullException("msiPatchFilesOnDisk", "Parameter msiPatchFilesOnDisk must not be empty.");
            }

            if (mainProductToPatch == null)
            {
                Logger.Instance.LogFatalMessage("Parameter mainProductToPatch must not be null.");
                throw new ArgumentNullException("mainProductToPatch", "Parameter mainProductToPatch must not be null.");
            }
            // ---

            Logger.Instance.LogTraceMessage(string.Format("Installing \"{0}\" MSI patches for product \"{1}\".", patchToUse.Files.MsiPatchFile.Count, mainProductToPatch.RegistryKeyName));

            // The MSI log mode is set on every call, so a verbose run followed by a quiet one does
            // not keep verbose logging.
            if (MsCmdLineStates.Verbose)
            {
                Logger.Instance.LogTraceMessage("Setting the MSI logmode to verbose.");
                Msi.SetLogModePatch(true);
            }
            else
            {
                Msi.SetLogModePatch(false);
            }

            Logger.Instance.LogTraceMessage("Starting transaction.");
            // Every .msp of the sub-patch is applied inside this one MSI transaction. The finally
            // block below commits it or asks MSI to roll back the patches already applied. If the
            // transaction cannot start, nothing is installed and null is returned.
            uint retVal = SetupGenMsiHelper.BeginTransaction("torneTec Setup install patch");
            if (retVal != (uint)MsiErrorDefinitions.ERROR_SUCCESS)
            {
                Logger.Instance.LogFatalMessage("Can't begin MSI transaction sequence. BeginTransaction returned the following error: {0} (0x{0:x8}).", retVal);
                return null;
            }

            // msiPatchInstalledSuccessfully starts true and is cleared by any failing step, and it
            // decides between commit and rollback. msiPatchCodes collects one pair per applied
            // patch, in application order, and UninstallPatches later walks that order in reverse.
            bool msiPatchInstalledSuccessfully = true;
            bool transactionEndedSuccessfully = false;
            var msiPatchCodes = new List<MsiProductCodePatchGuidPair>();
            try
            {
                // patch each product code defined in the 
                // sub-patch
                foreach (PatchDescriptionPatchFilesMsiPatchFile msiPatchFile in patchToUse.Files.MsiPatchFile)
                {
                    FileInfo fileInfoPatchFileOnDisk;
                    // Each file listed in the sub-patch must have a physical file in
                    // msiPatchFilesOnDisk. A missing one stops the loop and leads to rollback of
                    // everything applied so far.
                    if (!msiPatchFilesOnDisk.TryGetValue(msiPatchFile, out fileInfoPatchFileOnDisk))
                    {
                        Logger.Instance.LogErrorMessage("The physical MSI patch file for patch \"" + msiPatchFile.PatchGuid + "\" (\"" + msiPatchFile.FileName + "\") is missing.");
                        msiPatchInstalledSuccessfully = false;
                        break;
                    }

                    // find matching product code for all the main product code(s).
                    Logger.Instance.LogTraceMessage("Check if MSI patch \"" + msiPatchFile.PatchGuid + "\" (\"" + fileInfoPatchFileOnDisk.FullName + "\") must be installed.");
                    string productCodeToPatch = null;
                    // The installed codes form the outer loop. When several of the patch's product
                    // codes are installed, the one earliest in InstalledMsiProductCodes is chosen.
                    // Example: installed [P2, P1] with patch codes [P1, P2] targets P2.
                    foreach (string mainProductCode in mainProductToPatch.InstalledMsiProductCodes)
                    {
                        foreach (PatchDescriptionPatchFilesMsiPatchFileProductCode productCode in msiPatchFile.ProductCode)
                        {
                            string productCodeToCheck = productCode.ProductCode.ToUpper();
                            if (mainProductCode.Equals(productCodeToCheck, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Instance.LogTraceMessage("The MSI product \"" + mainProductCode + "\" is installed for main product \"" + mainProductToPatch.RegistryKeyName + "\".");
                                // The stored code is the upper-cased form from the patch
                                // description. That form is passed to MSI and recorded in the
                                // result pair.
                                productCodeToPatch = productCodeToCheck;
                                break;
                            }
                        }
                        if (productCodeToPatch != null)
                        {
                            break;
                        }
                    }
                    // If none of the patch's product codes is installed, the whole install fails;
                    // it is not treated as a skip.
                    if (productCodeToPatch == null)
                    {
                        Logger.Instance.LogErrorMessage("Patch for main product \"" + mainProductToPatch.RegistryKeyName + "\": could not find matching installed MSI product code for the product codes of the patch.");
                        msiPatchInstalledSuccessfully = false;
                        break;
                    }

                    // Install the patch
                    Logger.Instance.LogTraceMessage("Installing MSI patch \"" + fileInfoPatchFileOnDisk.FullName + "\" for MSI product \"" + productCodeToPatch + "\".");

                    // Get to properties from registry and save it in a variable
                    PropertiesFromRegistry = GetValueDataFromProductArp(mainProductToPatch, "InstallProperties");

                    // PropertiesFromRegistry is a static shared with UninstallPatches, which also
                    // passes it to MSI and refuses to run when it is empty. It is re-read from the
                    // main ARP entry's InstallProperties value for every patch file.
                    if (string.IsNullOrEmpty(PropertiesFromRegistry))
                    {
                        Logger.Instance.LogErrorMessage("The value \"InstallProperties\" in the main ARP entry does not exist or is invalid. Can't install this patch.");
                        msiPatchInstalledSuccessfully = false;
                        break;
                    }

                    String cachedMsiFilePath = string.Empty;
                    // When a cached local package of the product is found, it is read into memory
                    // and handed to SetIsActionRequiredEx before the install. With no package
                    // path, this step is skipped and the install goes ahead. A non-zero result
                    // only logs a warning.
                    cachedMsiFilePath = SetupGenMsiHelper.GetLocalPackagePath(productCodeToPatch);
                    Logger.Instance.LogInfoMessage(@"Local package: of " + productCodeToPatch + @" is <" + cachedMsiFilePath + ">");
                    byte[] msiBin = null;

                    if (!string.IsNullOrEmpty(cachedMsiFilePath))
                    {
                        msiBin = GetMsiBin(cachedMsiFilePath);
                        if (SetIsActionRequiredEx(true, msiBin) != 0)
                            Logger.Instance.LogWarningMessage("Warning in ActionRequired");
                    }

                    IntPtr ptrHwnd = IntPtr.Zero;
                    // In no-GUI mode MSI shows no UI. Otherwise the default level is combined with
                    // the no-UI and hide-cancel flags. The UI level is set again for each patch,
                    // right before its install call.
                    if (MsCmdLineStates.NoGui)
                    {
                        Logger.Instance.LogTraceMessage("Setting the MSI mode to INSTALLUILEVEL_NONE.");
                        Msi.MsiSetInternalUI(Msi.INSTALLUILEVEL.INSTALLUILEVEL_NONE | Msi.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref ptrHwnd);
                    }
                    else
                    {
                        Msi.MsiSetInternalUI(Msi.INSTALLUILEVEL.INSTALLUILEVEL_DEFAULT | Msi.INSTALLUILEVEL.INSTALLUILEVEL_NONE | Msi.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL, ref ptrHwnd);
                    }

                    bool isRestartNeeded;
                    // Applies one .msp to the chosen product, passing the ARP install properties,
                    // and reports through isRestartNeeded whether MSI asked for a restart.
                    retVal = SetupGenMsiHelper.InstallPatch(fileInfoPatchFileOnDisk, productCodeToPatch, PropertiesFromRegistry, out isRestartNeeded);
                    msiBin = null;
                    // The reset runs after each install, whether it succeeded or not. The catch
                    // block repeats it in case the install call throws.
                    SetIsActionRequiredEx(false, null);

                    if (isRestartNeeded)
                    {
                        Logger.Instance.LogTraceMessage("MSI returns: restart needed.");
                    }

                    // set environment information
                    MainResultRebootNeeded |= isRestartNeeded;

                    // A failed patch stops the loop, but its restart flag has already been ORed
                    // into MainResultRebootNeeded. Only successful patches are added to
                    // msiPatchCodes.
                    if (retVal != (uint)MsiErrorDefinitions.ERROR_SUCCESS)
                    {
                        Logger.Instance.LogErrorMessage("Error applying MSI update \"{0}\". The returned error was: {1} (0x{1:x8})", fileInfoPatchFileOnDisk.FullName, retVal);
                        msiPatchInstalledSuccessfully = false;
                        break;
                    }
                    else
                    {
                        msiPatchCodes.Add(new MsiProductCodePatchGuidPair(productCodeToPatch, msiPatchFile.PatchGuid));
                    }
                }
            }
            catch (Exception ex)
            {
                SetIsActionRequiredEx(false, null);
                Logger.Instance.LogErrorMessage("Exception occurred applying the MSI patches: " + ex.Message);
                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                msiPatchInstalledSuccessfully = false;
            }
            finally
            {
                bool isRestartRequired;
                Logger.Instance.LogTraceMessage("Ending transaction: \"{0}\".", msiPatchInstalledSuccessfully ? "commit" : "rollback");
                // Runs on every path once the transaction has begun: commit when all steps
                // succeeded, rollback otherwise. A restart reported here is added to
                // MainResultRebootNeeded even after a rollback.
                retVal = SetupGenMsiHelper.EndTransaction(msiPatchInstalledSuccessfully, out isRestartRequired);

                if (isRestartRequired)
                {
                    Logger.Instance.LogTraceMessage("MSI returns: restart required.");
                }

                // set enviroment information
                MainResultRebootNeeded |= isRestartRequired;

                if (retVal == (uint)MsiErrorDefinitions.ERROR_SUCCESS)
                {
                    // installation succeeded
                    transactionEndedSuccessfully = true;
                }
                else
                {
                    transactionEndedSuccessfully = false;
                    Logger.Instance.LogErrorMessage("Error executing MsiEndTransaction(\"{0}\"). The returned error was: {1} (0x{1:x8})", msiPatchInstalledSuccessfully ? "commit" : "rollback", retVal);
                }
            }

            // Both the patch loop and the transaction end must succeed. If the commit fails, null
            // is still returned even though every install call reported success.
            if (msiPatchInstalledSuccessfully && transactionEndedSuccessfully)
            {
                Logger.Instance.LogTraceMessage("MSI patch installed successfully.");
                return msiPatchCodes;
            }

            Logger.Instance.LogTraceMessage("MSI patch install failed.");
            return null;
        }

        /// <summary>
        /// Create an ARP entry for a patch.
        /// Only arguments "patchDescription" and "mainProductToPatch" must not be null,
        /// other arguments will be checked if they are null or empty.
        /// </summary>
        /// <param name="patchDescription">The patch description data.</param>
        /// <param name="mainProductToPatch">The product to which a patch must be applied.</param>
        /// <param name="patchInstallerToUse">
        /// If {arg} is <c>null</c> than no uninstall entry will be created.
        /// Otherwise an uninstall registry entry will be created with this property as the uninstaller.
        /// If the property is <c>null</c>, no uninstall entry will be created.
        /// </param>
        /// <param name="msiProductCodes">The installed msi patch codes.</param>
        internal static bool CreateArpPatchEntry(PatchDescription patchDescription, ArpMainEntry mainProductToPatch, FileInfo patchInstallerToUse, List<MsiProductCodePatchGuidPair> msiProductCodes)
        {
            // --- Check null arguments
            if (patchDescription == null)
            {
                Logger.Instance.LogFatalMessage("Parameter patchDescription must not be null.");
                throw new ArgumentNullException("patchDescription", "Parameter patchDescription must not be null.");
            }

            if (mainProductToPatch == null)
            {
                Logger.Instance.LogFatalMessage("Parameter mainProductToPatch must not be null.");
                throw new ArgumentNullException("mainProductToPatch", "Parameter mainProductToPatch must not be null.");
            }

            // A null installer is allowed and only logged. An installer that is given must exist
            // on disk, or the method throws before writing anything.
            if (patchInstallerToUse == null)
            {
                Logger.Instance.LogInfoMessage("Parameter patchInstallerToUse is null. Can't create an uninstall entry.");
            }
            else
            {
                if (!patchInstallerToUse.Exists)
                {
                    Logger.Instance.LogFatalMessage("Parameter patchInstallerToUse: File does not exist. \"" + patchInstallerToUse.FullName + "\".");
                    throw new ArgumentException("Parameter patchInstallerToUse: File does not exist. \"" + patchInstallerToUse.FullName + "\".", "patchInstallerToUse");
                }
            }

            if (msiProductCodes == null)
            {
                Logger.Instance.LogFatalMessage("Parameter msiProductCodes must not be null.");
                throw new ArgumentNullException("msiProductCodes", "Parameter msiProductCodes must not be null.");
            }

            // The pairs must be non-empty, because they are handed to GetArpPatchEntry together
            // with the values below.
            if (msiProductCodes.Count == 0)
            {
                Logger.Instance.LogFatalMessage("Parameter msiProductCodes must not be empty.");
                throw new ArgumentException("Parameter msiProductCodes must not be empty.", "msiProductCodes");
            }
            // ---

            if (patchInstallerToUse != null)
            {
                Logger.Instance.LogTraceMessage(string.Format("Creating ARP patch entry for patch \"{0}\", main product \"{1}\", torneTec Setup \"{2}\", \"{3}\" installed MSI patches.", patchDescription.PatchVersion.MainPatchGuid, mainProductToPatch.RegistryKeyName, patchInstallerToUse.FullName, msiProductCodes.Count));
            }

            // Maps registry value names to their data. Dictionary.Add throws on a repeated name,
            // so each name may be added at most once, and the branches below keep that rule.
            // ParentDisplayName is copied from the main entry's DisplayName value; if that value
            // is missing or is not a string, the exception escapes this method, since it is
            // outside the try.
            var values = new Dictionary<string, string>();

            // --- Values from ArpMainEntry
            values.Add("ParentDisplayName", (string)mainProductToPatch.Values["DisplayName"].data);
            values.Add("ParentKeyName", mainProductToPatch.RegistryKeyName);
            // A patch marked invisible gets SystemComponent set to 1. No icon values are written
            // for it, even when an installer is given.
            if (!patchDescription.Arp.Visible)
            {
                values.Add("SystemComponent", "1");
            }

            // The installer's own path serves as both IconFileName and DisplayIcon, so the ARP
            // list shows the installer's icon for the patch.
            if (patchInstallerToUse != null && patchDescription.Arp.Visible)
            {
                // use torneTec Setup icon as DisplayIcon value
                values.Add("IconFileName", patchInstallerToUse.FullName);
                values.Add("DisplayIcon", patchInstallerToUse.FullName);
            }
            // ---

            // --- Values from Patch Description
            // optional values are only added when they are filled
            if (!string.IsNullOrEmpty(patchDescription.Arp.Comments))
            {
                values.Add("Comments", patchDescription.Arp.Comments);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.Contact))
            {
                values.Add("Contact", patchDescription.Arp.Contact);
            }

            // Example: DisplayName "Product Update" with DisplayPostfix "SP1" is stored as
            // "Product Update SP1". An empty postfix keeps the name alone, and an empty name drops
            // both.
            if (!string.IsNullOrEmpty(patchDescription.Arp.DisplayName))
            {
                // DisplayName of PatchDesc = DisplayName of Arp + DisplayPostfix if it is filled
                var combinedDisplayName = patchDescription.Arp.DisplayName;

                if (!string.IsNullOrEmpty(patchDescription.Arp.DisplayPostfix))
                {
                    combinedDisplayName = patchDescription.Arp.DisplayName + " " + patchDescription.Arp.DisplayPostfix;
                }

                values.Add("DisplayName", combinedDisplayName);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.DisplayVersion))
            {
                values.Add("DisplayVersion", patchDescription.Arp.DisplayVersion);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.HelpLink))
            {
                values.Add("HelpLink", patchDescription.Arp.HelpLink);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.HelpTelephone))
            {
                values.Add("HelpTelephone", patchDescription.Arp.HelpTelephone);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.Publisher))
            {
                values.Add("Publisher", patchDescription.Arp.Publisher);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.Readme))
            {
                values.Add("Readme", patchDescription.Arp.Readme);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.URLInfoAbout))
            {
                values.Add("UrlInfoAbout", patchDescription.Arp.URLInfoAbout);
            }

            if (!string.IsNullOrEmpty(patchDescription.Arp.URLUpdateInfo))
            {
                values.Add("UrlUpdateInfo", patchDescription.Arp.URLUpdateInfo);
            }
            // ---

            values.Add("NoModify", "1");
            // NoModify and NoRepair are written as 1 for every patch entry, regardless of the
            // patch description.
            values.Add("NoRepair", "1");

            try
            {
                // GetArpPatchEntry builds the entry from the main product's key name, the patch
                // version, the collected values and the pairs. The writer also receives the
                // installer's full path. Any exception from either call is logged and turned into
                // false.
                ArpPatchEntryHelper.WriteArpEntryToRegistry(ArpPatchEntryHelper.GetArpPatchEntry(mainProductToPatch.RegistryKeyName, patchDescription.PatchVersion.MainPatchVersion, values, msiProductCodes), patchInstallerToUse.FullName);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't create the ARP patch entry for patch \"" + patchDescription.PatchVersion.MainPatchGuid + "\", product \"" + mainProductToPatch.RegistryKeyName + "\". Reason: \"" + ex.Message + "\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the MSI patches recorded in an ARP patch entry, then deletes that entry,
        /// rebuilds the reg-free manifest for the product's install location and runs an optional
        /// CustomInstall.bat. It returns false at once if the recorded list is missing or the MSI
        /// removal fails. Later steps can only turn the result to false, and each of them still
        /// runs.
        /// </summary>
        internal static bool Uninstall(ArpPatchEntry patchToDelete, ArpMainEntry mainProduct)
        {
            // --- Check null arguments
            if (null == patchToDelete)
            {
                Logger.Instance.LogFatalMessage("Parameter patchToDelete must not be null.");
                throw new ArgumentNullException("patchToDelete", "Parameter patchToDelete must not be null.");
            }

            if (null == mainProduct)
            {
                Logger.Instance.LogFatalMessage("Parameter mainProduct must not be null.");
                throw new ArgumentNullException("mainProduct", "Parameter mainProduct must not be null.");
            }
            // ---

            PatchInstaller.SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_Uninstalling);
            // TornetecCreated holds the product/patch list written at install time. Without it the
            // MSI patches cannot be identified, so nothing is removed.
            if (patchToDelete.TornetecCreated != null)
            {
                bool patchesRemovedSuccessfully = false;

                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_WaitMSI);
                // With the progress text switched to the MSI-wait message, waits on
                // MsiInProgress.PollIsNoMsiInProgress before starting any MSI work, then restores
                // the uninstall text.
                MsiInProgress.PollIsNoMsiInProgress(1, 60);
                SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_Uninstalling);

                // Only delete ARP entry if the patches were uninstalled successfully
                try
                {
                    // The stored string is parsed back into product-code/patch-GUID pairs. A parse
                    // failure is caught here the same way as an UninstallPatches failure, and the
                    // ARP entry is kept.
                    patchesRemovedSuccessfully = UninstallPatches(MsiProductCodePatchGuidPair.GetListFromString(patchToDelete.TornetecCreated), mainProduct);
                }
                catch (Exception)
                {
                    Logger.Instance.LogFatalMessage("Method UninstallPatches failed.");
                    Logger.Instance.LogTraceMessage("Will not remove the ARP patch entry \"" + patchToDelete.RegistryKeyName + "\".");
                    patchesRemovedSuccessfully = false;
                }

                if (patchesRemovedSuccessfully)
                {
                    try
                    {
                        // A failure to delete the registry entry is only logged. The patches are
                        // already removed, so the method continues and can still return true.
                        patchToDelete.RemoveArpEntryFromRegistry();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogErrorMessage("Could not remove the ARP patch entry \"" + patchToDelete.RegistryKeyName + "\" failed. Reason: \"" + ex.Message + "\".");
                    }
                }
                else
                {
                    Logger.Instance.LogErrorMessage("UninstallPatches failed. Will not remove the ARP patch entry \"" + patchToDelete.RegistryKeyName + "\".");
                    return false;
                }
            }
            else
            {
                Logger.Instance.LogErrorMessage("The list of installed patch guids is missing from the ARP patch entry \"" + patchToDelete.RegistryKeyName + "\". Cannot uninstall.");
                return false;
            }

            // adjust the progressbar
            BackgroundWindow.ProgressBarIncrement(1);

            // Rebuild reg-free app manifest
            PatchInstaller.SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_RegFreeApplicationManifestCollector);

            // From here on, failures are collected in result rather than returned, so both the
            // manifest rebuild and the batch step are always attempted.
            bool result = true;

            if (!RunRegFreeManifestCollector(mainProduct.InstallLocation))
            {
                Logger.Instance.LogErrorMessage("Running RegFreeApplicationManifestCollector failed after patch uninstall.");
                result = false;
            }

            // Execute a post MSP action
            string postMSI = Helpers.Filesystem.EndWithPathSeperator(Application.StartupPath) + "CustomInstall.bat";
            // CustomInstall.bat is looked for in the directory of the running executable. When it
            // is absent, this step is skipped without affecting the result.
            if (File.Exists(postMSI))
            {
                PatchInstaller.SetProgressMessage(UserInterface.Forms.Properties.Resources.BackgroundWindow_Activity_PostMsiActions);
                if (!ExecutePostMspAction(postMSI))
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Uninstall a set of patches in reverse order.
        /// </summary>
        /// <param name="mainProduct">The main product from which the patches will be uninstalled.</param>
        /// <returns><code>true</code> if patches have been removed successfully, otherwise <code>false</code>.</returns>
        internal static bool UninstallPatches(IList<MsiProductCodePatchGuidPair> msiPatchCodes, ArpMainEntry mainProduct)
        {
            // --- Check null arguments
            if (msiPatchCodes == null)
            {
                Logger.Instance.LogFatalMessage("Parameter msiPatchCodes must not be null.");
                throw new ArgumentNullException("msiPatchCodes", "Parameter msiPatchCodes must not be null.");
            }

            // An empty list counts as success, and no MSI transaction is opened.
            if (msiPatchCodes.Count == 0)
            {
                Logger.Instance.LogWarningMessage("Parameter msiPatchCodes is empty. Nothing to do");
                return true;
            }
            // ---

            if (MsCmdLineStates.Verbose)
            {
                Msi.SetLogModePatch(true);
            }
            else
            {
                Msi.SetLogModePatch(false);
            }

            // All removals share this one MSI transaction. The finally block commits it only if
            // every removal succeeded.
            UInt32 retVal = SetupGenMsiHelper.BeginTransaction("torneTec Setup uninstall patch");

            if (retVal != (uint)MsiErrorDefinitions.ERROR_SUCCESS)
            {
                Logger.Instance.LogFatalMessage("Can't begin MSI remove patch sequence. BeginTransaction returned the following error: {0} (0x{0:x8}).", retVal);
                return false;
            }


            bool msiPatchUninstalledSuccessfully = true;
            bool transactionEndedSuccessfully = false;
            // This static is the one InstallPatch fills. When it is empty, the transaction opened
            // above is ended here with rollback, because this early return happens before the try
            // and so skips the finally block below.
            if (string.IsNullOrEmpty(PropertiesFromRegistry))
            {
                Logger.Instance.LogErrorMessage("The value \"InstallProperties\" in the main ARP entry does not exist or is invalid. Can't install this patch.");
                msiPatchUninstalledSuccessfully = false;
                bool isRestartRequired;
                SetupGenMsiHelper.EndTransaction(false, out isRestartRequired);
                MainResultRebootNeeded |= isRestartRequired;
                return false;
            }

            try
            {
                // Patches are removed in reverse order. Each removal needs the recorded product code
                // as well as the patch GUID.
                foreach (var msiPatchCode in System.Linq.Enumerable.Reverse(msiPatchCodes))
                {
                    // As in InstallPatch, the product's cached package is loaded for
                    // SetIsActionRequiredEx, keyed by each pair's recorded product code. Example:
                    // pairs recorded as [A, B, C] are removed C, then B, then A.
                    String cachedMsiFilePath = string.Empty;
                    cachedMsiFilePath = SetupGenMsiHelper.GetLocalPackagePath(msiPatchCode.ProductCode);
                    Logger.Instance.LogInfoMessage(@"Local package: of " + msiPatchCode.ProductCode + @" is <" + cachedMsiFilePath + ">");
                    byte[] msiBin = null;

                    if (!string.IsNullOrEmpty(cachedMsiFilePath))
                    {
                        msiBin = GetMsiBin(cachedMsiFilePath);
                        if (SetIsActionRequiredEx(true, msiBin) != 0)
                            Logger.Instance.LogWarningMessage("Warning in ActionRequired");
                    }

                    IntPtr ptrHwnd = IntPtr.Zero;
                    if (MsCmdLineStates.NoGui)
                    {
                        Logger.Instance.LogTraceMessage("Setting the MSI mode to INSTALLUILEVEL_NONE.");
                        Msi.MsiSetInternalUI(Msi.INSTALLUILEVEL.INSTALLUILEVEL_NONE | Msi.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref ptrHwnd);
                    }
                    else
                    {
                        Msi.MsiSetInternalUI(Msi.INSTALLUILEVEL.INSTALLUILEVEL_DEFAULT | Msi.INSTALLUILEVEL.INSTALLUILEVEL_NONE | Msi.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL, ref ptrHwnd);
                    }

                    bool isRestartNeeded;
                    // The recorded patch GUID and product code identify what MSI removes. The
                    // shared properties string is passed along with them.
                    retVal = SetupGenMsiHelper.UninstallPatch(msiPatchCode.PatchGuid, msiPatchCode.ProductCode, PropertiesFromRegistry, out isRestartNeeded);
                    msiBin = null;
                    // The reset runs after every removal attempt. The catch block repeats it if
                    // the call throws.
                    SetIsActionRequiredEx(false, null);

                    if (isRestartNeeded)
                    {
                        Logger.Instance.LogTraceMessage("MSI returns: restart needed.");
                    }

                    // set environment information
                    MainResultRebootNeeded |= isRestartNeeded;

                    // The first failed removal stops the loop, and later pairs in the reversed
                    // order are not attempted. The finally block then asks MSI to roll back the
                    // removals already made.
                    if (retVal != (uint)MsiErrorDefinitions.ERROR_SUCCESS)
                    {
                        Logger.Instance.LogErrorMessage("Error removing MSI patch \"{0}\" from product \"{1}\". The returned error was: {2} (0x{2:x8})", msiPatchCode.PatchGuid, msiPatchCode.ProductCode, retVal);
                        msiPatchUninstalledSuccessfully = false;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                SetIsActionRequiredEx(false, null);
                Logger.Instance.LogErrorMessage("Exception occurred uninstalling the MSI patches: " + ex.Message);
                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                msiPatchUninstalledSuccessfully = false;
            }
            finally
            {
                bool isRestartRequired;
                // Commits when every removal succeeded, otherwise rolls back. The restart flag is
                // accumulated in either case.
                retVal = SetupGenMsiHelper.EndTransaction(msiPatchUninstalledSuccessfully, out isRestartRequired);

                // set enviroment information
                MainResultRebootNeeded |= isRestartRequired;

                if (retVal == (uint)MsiErrorDefinitions.ERROR_SUCCESS)
                {
                    // uninstallation succeeded
                    transactionEndedSuccessfully = true;
                }
                else
                {
                    transactionEndedSuccessfully = false;
                    Logger.Instance.LogErrorMessage("Error executing MsiEndTransaction({0}). The returned error was: {1} (0x{1:x8})", msiPatchUninstalledSuccessfully, retVal);
                }
            }

            // Returns true only when the removals and the transaction end both succeeded.
            // Uninstall keeps the ARP entry when this returns false.
            if (msiPatchUninstalledSuccessfully && transactionEndedSuccessfully)
            {
                return true;
            }

            return false;
        }

        #endregion Public Methods
    }
}
