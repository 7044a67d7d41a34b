#region

using torneTec.SetupGen.Helpers;

using torneTec.SetupGen.Helpers.Arp;

using torneTec.SetupGen.Helpers.Parser;

using torneTec.SetupGen.Logging;

using torneTec.SetupGen.PatchInstaller.CommandLine;

using torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper;

using torneTec.SetupGen.PatchInstaller.Properties;

using torneTec.SetupGen.PatchInstaller.UserInterface;

using torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties;

using System;

using System.Collections.Generic;


using System.IO;


using System.Text;


using System.Windows.Forms;

#endregion

namespace torneTec.SetupGen.PatchInstaller

{
    /// <summary>

    /// A static class that can find installed instances of a patch.

    /// </summary>

    public static partial class PatchInstaller

    {

        #region General internal methods



        /// <summary>

        /// Finds the instance of the current patch in the current Windows user account.

        /// </summary>

        /// <param name="patchDescription">

        /// The patch description object where the guid to match is provided.

        /// </param>

        /// <returns>

        /// A dictionary all with installed patch instances. If no patch instance is found, this dictionary is empty.

        /// The dictionary contains beside the ARP entry also which of the patches described in the PatchInfo.xml file was found

        /// under which product GUID.

        /// The product GUID is upper case and is used as key for the dictionary.

        /// </returns>

        internal static Dictionary<string, PatchDescriptionPatch> FindInstalledPatchInstances(PatchDescription patchDescription)

        {

            Logger.Instance.LogTraceMessage("Find all installed instances of current patch version");

            var productPatchMap = new Dictionary<string, PatchDescriptionPatch>();

            // Checks for all products which can be patched by this patch and returns all installed.

            foreach (PatchDescriptionPatch patch in patchDescription.Patch)

            {

                foreach (PatchDescriptionPatchMainProductCode patchMainProductCode in patch.MainProductCode)

                {

                    // An error for one product code is logged and skipped so that the remaining
                    // products are still checked. The method therefore never fails as a whole
                    // because of a single product.
                    try

                    {

                        // The ARP key of an installed patch is the upper-case main product code
                        // followed directly by the main patch version, with no separator. Only the
                        // key's existence is checked here; its values are not read.
                        var hypPatchRegistryGuid = patchMainProductCode.MainProductCode.ToUpper() + patchDescription.PatchVersion.MainPatchVersion;



                        Logger.Instance.LogTraceMessage("Check if patch \"" + hypPatchRegistryGuid + "\" with current version is installed.");

                        var patchArpEntry = ArpMainEntryHelper.GetArpMainEntry(hypPatchRegistryGuid);



                        if (patchArpEntry.RegKeyExists)

                        {

                            Logger.Instance.LogTraceMessage("Found Patch \"" + hypPatchRegistryGuid + "\" with current version..");

                            // Dictionary.Add throws on a duplicate key. If two patch entries list
                            // the same product code, the second Add lands in the catch below: it
                            // is logged, and the first patch stays mapped to that product.
                            productPatchMap.Add(patchMainProductCode.MainProductCode.ToUpper(), patch);

                        }

                        else

                        {

                            Logger.Instance.LogTraceMessage("No Patch \"" + hypPatchRegistryGuid + "\" with current version found.");

                        }

                    }

                    catch (Exception exception)

                    {

                        Logger.Instance.LogTraceMessage("Could not get an ArpMainEntry object for product \"" + patchMainProductCode.MainProductCode + "\". Reason: " + exception.Message);

                        Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exception));

                        Logger.Instance.LogTraceMessage("Continuing with next product.");

                    }

                }

            }

            Logger.Instance.LogTraceMessage(string.Format("Found \"{0}\" product(s).", productPatchMap.Count));

            return productPatchMap;

        }



        /// <summary>

        /// Given a product guid string or a installation directory path,

        /// determines, if that product is installed with the former main product

        /// code and if the patch identified by <paramref name="patchDescription"/> is installed for the product.

        /// </summary>

        /// <param name="productDescription">

        /// A guid of an MSI product as string or a directory. If a directory is used and a torneTec product is found in the directory,

        /// the respective product is described with <paramref name="mainProductArpEntry"/>.

        /// If a guid is used or the installation directory was found to be corresponding with a

        /// torneTec MSI, the respective product is described in <paramref name="mainProductArpEntry"/>.

        /// </param>

        /// <param name="patchDescription">

        /// The patch description.

        /// </param>

        /// <param name="mainProductArpEntry">

        /// The ARP for the product, if the patch is installed for it. Null, if that cannot be determined from ARP entries.

        /// </param>

        /// <param name="patchArpEntry">

        /// The ARP patch entry that corresponds to the <paramref name="patchDescription"/>, if that patch is installed for the

        /// product determined by <paramref name="mainProductArpEntry"/>.</param>

        /// <returns>

        /// true, if the patch given by <paramref name="patchDescription"/> is installed for the product identified by <paramref name="mainProductArpEntry"/>.

        /// </returns>

        internal static bool FindInstalledProductAndPatch(string productDescription, PatchDescription patchDescription, out ArpMainEntry mainProductArpEntry, out ArpPatchEntry patchArpEntry)

        {



            // A null or empty description cannot be told apart as a GUID or a directory, so it is
            // rejected outright rather than being reported as not installed.
            if (string.IsNullOrEmpty(productDescription))

            {

                Logger.Instance.LogFatalMessage("Parameter productDescription must not be empty.");

                throw new ArgumentNullException("productDescription", "Parameter productDescription must not be empty.");

            }

            Logger.Instance.LogTraceMessage("Search installed product \"" + productDescription + "\" that has applied patch \"" + patchDescription.PatchVersion.MainPatchVersion + "\".");

            Guid guid;

            string guidForConversion;

            // Check productDescription if it contains a Guid

            try

            {

                // The Guid constructor accepts several formats, for example with or without braces
                // or hyphens. Format "B" normalizes to "{XXXXXXXX-...}" so the string can be
                // compared with MainProductCode values in braced form.
                guid = new Guid(productDescription);

                guidForConversion = guid.ToString("B").ToUpper();

            }

            catch (Exception)

            {

                // product description does not contain a guid: product description is expected to contain a directory.

                guidForConversion = null;

            }

            if (guidForConversion != null)

            {

                // found the products guid: perhaps we know it already

                Logger.Instance.LogTraceMessage("The product description string contains a MainProductCode guid: \"" + guidForConversion + "\".");

                // A GUID that belongs to none of the patch entries returns false before the
                // registry is read at all.
                bool found = false;

                foreach (PatchDescriptionPatch patch in patchDescription.Patch)

                {

                    // The inner break only leaves the product-code loop, so this check stops the
                    // outer loop too once a match has been found.
                    if (found)

                    {

                        break;

                    }

                    foreach (PatchDescriptionPatchMainProductCode patchMainProductCode in patch.MainProductCode)

                    {

                        Logger.Instance.LogTraceMessage("Compare mainProductCode        : " + guidForConversion + " to...");

                        Logger.Instance.LogTraceMessage("Compare curPatchMainProductCode: " + patchMainProductCode.MainProductCode);



                        // string.Equals(string, string, StringComparison), since .NET FX 2.0 does not support ignoring character width,

                        // but that issue is not important here.

                        if (

                            guidForConversion.Equals(

                                patchMainProductCode.MainProductCode,

                                StringComparison.OrdinalIgnoreCase

                            )

                        )

                        {

                            found = true;

                            Logger.Instance.LogTraceMessage("found");

                            break;

                        }

                        Logger.Instance.LogTraceMessage("not match");

                    }

                }

                if (!found)

                {

                    Logger.Instance.LogTraceMessage("The MainProductCode GUID: \"" + guidForConversion + "\" does not match with the current PatchDescription.");

                    mainProductArpEntry = null;

                    patchArpEntry = null;

                    return false;

                }

                // ok: we know that the guid determined from the product description in a way

                // suitable for this patch, lets see if the product is installed:

                try

                {

                    mainProductArpEntry = ArpMainEntryHelper.GetArpMainEntry(guidForConversion);

                }

                catch (Exception exception)

                {

                    Logger.Instance.LogInfoMessage("Can't find an ARP entry for product \"" + guidForConversion + "\". Reason: " + exception.Message);

                    Logger.Instance.LogInfoMessage("Stack trace: " + exception.StackTrace);

                    mainProductArpEntry = null;

                }

            }

            else

            {

                // first :we have to find the product arp entry.

                Logger.Instance.LogTraceMessage("The product description string contains a directory: find the corresponding ARP entry.");

                try

                {

                    mainProductArpEntry = FindMainProductForDirectory(productDescription, patchDescription);

                }

                catch (Exception exception)

                {

                    Logger.Instance.LogInfoMessage("Can't find an ARP entry for product path \"" + productDescription + "\". Reason: " + exception.Message);

                    Logger.Instance.LogInfoMessage("Stack trace: " + exception.StackTrace);

                    mainProductArpEntry = null;

                }

                if (mainProductArpEntry != null)

                {

                    // The loops here do not stop at the first match; they only record whether the
                    // registry key name of the found product is one of the product codes of this
                    // patch.
                    bool found = false;

                    foreach (PatchDescriptionPatch patch in patchDescription.Patch)

                    {

                        foreach (PatchDescriptionPatchMainProductCode patchMainProductCode in patch.MainProductCode)

                        {

                            // string.Equals(string, string, StringComparison), since .NET FX 2.0 does not support ignoring character width,

                            // but that issue is not important here.

                            if (mainProductArpEntry.RegistryKeyName.Equals(patchMainProductCode.MainProductCode, StringComparison.OrdinalIgnoreCase))

                            {

                                found = true;

                            }

                        }

                    }

                    if (!found)

                    {

                        Logger.Instance.LogTraceMessage("The MainProductCode guid: \"" + mainProductArpEntry.MainProductCode + "\" of the product in: \"" + mainProductArpEntry.InstallLocation + "\" does not match with the current PatchDescription.");

                        mainProductArpEntry = null;

                        patchArpEntry = null;

                        return false;

                    }

                }

            }



            // Both paths end up here. A null entry covers a lookup that threw, or no product found
            // in the directory; an entry whose key is missing means the GUID is valid but the
            // product is not installed.
            if ((mainProductArpEntry == null) || (!mainProductArpEntry.RegKeyExists))

            {

                Logger.Instance.LogWarningMessage("No installed product found for product description string \"" + productDescription + "\".");

                patchArpEntry = null;

                return false;

            }

            // second: find the product patch entry.

            Logger.Instance.LogTraceMessage("Search all installed updates for found product \"" + mainProductArpEntry.RegistryKeyName + "\".");

            List<ArpPatchEntry> installedPatches = ArpPatchEntry.GetAllPatches(mainProductArpEntry);

            if (installedPatches != null)

            {

                Logger.Instance.LogTraceMessage(string.Format("Found \"{0}\" installed patches for product \"{1}\".", installedPatches.Count, mainProductArpEntry.RegistryKeyName));

            }

            if ((installedPatches == null) || (installedPatches.Count == 0))

            {

                // no patches installed for that: no check necessary

                Logger.Instance.LogWarningMessage("Patch with version \"" + patchDescription.PatchVersion.MainPatchVersion + "\" not installed for product \"" + mainProductArpEntry.RegistryKeyName + "\".");

                patchArpEntry = null;

                return false;

            }

            // third - search patch entry. Version comparision must be done with normalized versions, so "9.8" matches "9.8.0"

            MsiVersion myVersion;

            try

            {

                // MsiVersion normalizes the version so that, for example, "9.8" equals an
                // installed "9.8.0". A version that cannot be parsed counts as not installed
                // rather than causing an exception.
                myVersion = new MsiVersion(patchDescription.PatchVersion.MainPatchVersion);

            }

            catch (Exception exception)

            {

                Logger.Instance.LogErrorMessage("Could not normalize patch version \"" + patchDescription.PatchVersion.MainPatchVersion + "\".");

                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exception));

                patchArpEntry = null;

                return false;

            }

            if (myVersion.ToString() != patchDescription.PatchVersion.MainPatchVersion.Trim())

            {

                Logger.Instance.LogTraceMessage("Using normalized version \"" + myVersion.ToString() + "\" instead of \"" + patchDescription.PatchVersion.MainPatchVersion + "\".");

            }

            foreach (ArpPatchEntry arpPatchEntry in installedPatches)

            {

                // Installed patch entries without a version can never match and are skipped. The
                // first entry with an equal version wins.
                if (arpPatchEntry.Version != null)

                {

                    Logger.Instance.LogTraceMessage("Comparing version of installed patch \"" + arpPatchEntry.Version.ToString() + "\" with sought after version \"" + patchDescription.PatchVersion.MainPatchVersion + "\".");

                    if (arpPatchEntry.Version.Equals(myVersion))

                    {

                        Logger.Instance.LogTraceMessage("Installed patch with version number \"" + patchDescription.PatchVersion.MainPatchVersion + "\" found for product \"" + mainProductArpEntry.RegistryKeyName + "\": \"" + arpPatchEntry.RegistryKeyName + "\"." );

                        patchArpEntry = arpPatchEntry;

                        return true;

                    }

                }

            }

            Logger.Instance.LogWarningMessage("No installed update with version number \"" + patchDescription.PatchVersion.MainPatchVersion + "\" found for product \"" + mainProductArpEntry.RegistryKeyName + "\".");

            patchArpEntry = null;

            return false;

        }



        /// <summary>

        /// Finds the main product that could be patched or, have been patched in directory given with installDirectoryName.

        /// If the product was already patched, it may not be found.

        /// </summary>

        /// <param name="installDirectoryName">

        /// Name of the install directory to serach the installed product.

        /// </param>

        /// <param name="patchDescription">

        /// The patch description: the found product will have a main product code matching a main product code of this description.

        /// </param>

        /// <returns>

        /// The main product installed in <paramref name="installDirectoryName"/> or, if the patch to which patchDescription belongs were installed,

        /// the main product which had been patched.

        /// Null, if there was not found any ARP entry that matches with any main product code of the patches description.

        /// </returns>

        internal static ArpMainEntry FindMainProductForDirectory(string installDirectoryName, PatchDescription patchDescription)

        {

            // paramter checking

            if (string.IsNullOrEmpty(installDirectoryName))

            {

                Logger.Instance.LogErrorMessage("Parameter installDirectoryName must not be empty.");

                throw new ArgumentNullException("installDirectoryName", "Parameter installDirectoryName must not be empty.");

            }

            // A path that does not exist is rejected before any registry lookup.
            // FindInstalledProductAndPatch catches this exception and treats it as no product
            // found.
            if (!Directory.Exists(installDirectoryName))

            {

                throw new DirectoryNotFoundException("The directory \"" + installDirectoryName + "\" does not exist.");

            }

            try

            {

                DirectoryInfo dirInfo = new DirectoryInfo(installDirectoryName);

            }

            catch (DirectoryNotFoundException)

            {

                Logger.Instance.LogErrorMessage("The directory \"" + installDirectoryName + "\" does not exist.");

            }

            catch (Exception exception)

            {

                Logger.Instance.LogErrorMessage("Can't get DirectoryInfo object for directory \"" + installDirectoryName + "\". Reason: \"" + exception.Message + "\"");

                Logger.Instance.LogErrorMessage(Logger.Instance.GetFullStackTrace(exception));

                throw new InvalidOperationException("Can't get DirectoryInfo for directory \"" + installDirectoryName + "\".", exception);

            }

            if (patchDescription == null)

            {

                Logger.Instance.LogErrorMessage("Parameter patchDescription must not be null.");

                throw new ArgumentNullException("patchDescription", "Parameter patchDescription must not be null.");

            }



            // main algorithm

            Logger.Instance.LogTraceMessage("Searching product installed in directory \"" + installDirectoryName + "\" that can be updated with: \"" + patchDescription.PatchVersion.MainPatchGuid + "\".");

            foreach (PatchDescriptionPatch patch in patchDescription.Patch)

            {

                foreach (PatchDescriptionPatchMainProductCode patchMainProductCode in patch.MainProductCode)

                {

                    try

                    {

                        string checkGuid = patchMainProductCode.MainProductCode.ToUpper();

                        Logger.Instance.LogTraceMessage("Check, if the product \"" + checkGuid + "\" is installed in directory \"" + installDirectoryName + "\".");

                        ArpMainEntry mainEntry;

                        // A failing lookup for one code is treated as not installed, so the search
                        // moves on to the next main product code instead of aborting.
                        try

                        {

                            mainEntry = ArpMainEntryHelper.GetArpMainEntry(checkGuid);

                        }

                        catch (Exception exception)

                        {

                            Logger.Instance.LogTraceMessage("Can't create an ARP entry for product \"" + checkGuid + "\". Ignoring error: \"" + exception.Message + "\"");

                            Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(exception));

                            mainEntry = null;

                        }

                        if ((mainEntry == null) || (!mainEntry.RegKeyExists))

                        {

                            Logger.Instance.LogTraceMessage("Ignoring not installed product \"" + checkGuid + "\". Continuing the search.");

                            continue;

                        }

                        // Only products that carry the TornetecCreated value and an install
                        // location count. The paths are compared without case and without trailing
                        // path separators, so a relative form prevents a
                        // match.
                        if ((!string.IsNullOrEmpty(mainEntry.TornetecCreated)) && (!string.IsNullOrEmpty(mainEntry.InstallLocation)) && (installDirectoryName.TrimEnd('\\', '/').ToUpper().Equals(mainEntry.InstallLocation.TrimEnd('\\', '/').ToUpper())))

                        {

                            Logger.Instance.LogTraceMessage("Found product \"" + mainEntry.RegistryKeyName + "\" installed in directory \"" + installDirectoryName + "\".");

                            return mainEntry;

                        }

                    }

                    catch (Exception exception)

                    {

                        Logger.Instance.LogTraceMessage("Could not search product installation \"" + patchMainProductCode.MainProductCode + "\" in directory \"" + installDirectoryName + "\". Reason: \"" + exception.Message + "\" ");

                        Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(exception));

                        Logger.Instance.LogTraceMessage("Continuing the search.");

                    }

                }

            }

            Logger.Instance.LogTraceMessage("All MainProductCodes in the PatchInfo are examined and no match was found.");

            return null;

        }



        #endregion



        #region PatchInstaller mode internal methods



        #region Install method



        /// <summary>

        /// Installs the patch for the given main product and creates the ARP patch entry.

        /// </summary>

        /// <param name="patchDescription">

        /// The patch that is installed in case of this path installer.

        /// </param>

        /// <param name="patchToUse">

        /// The patch.

        /// </param>

        /// <param name="mainProductToPatch">

        /// The main product which should be patched.

        /// </param>

        /// <returns>

        /// true, if the installer mode finished successfully.

        ///

        /// The return value of MsiExec is verified. If the return value of the process is not success (0 or 3010)

        /// the method will return false.

        /// </returns>

        internal static bool Install(PatchDescription patchDescription, PatchDescriptionPatch patchToUse, ArpMainEntry mainProductToPatch)

        {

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

            Logger.Instance.LogTraceMessage("Installing patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\" for product \"" + mainProductToPatch.RegistryKeyName + "\".");



            SetProgressMessage(Resources.BackgroundWindow_Activity_InstallingPatch);



            // copy the PatchInstaller to the target directory

            DirectoryInfo sourceDir = new DirectoryInfo(Filesystem.EndWithPathSeperator(patchDescription.TemporaryDirectory.ToString()));

            FileInfo sourcePatchInstallerFileInfo = new FileInfo(Filesystem.EndWithPathSeperator(sourceDir.FullName) + "MergedPatchInstaller.exe");



            String sourcePatchInstallerPathFileName = Filesystem.EndWithPathSeperator(patchDescription.TemporaryDirectory.ToString()) + "MergedPatchInstaller.exe";

            // The updater is kept in a per-patch folder under common program files, keyed by the
            // upper-case main patch GUID, so that patches do not overwrite each other's updater. A
            // Legal subfolder sits inside it.
            String targetDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + Filesystem.EndWithPathSeperator(@"\torneTec\Setup\") +Filesystem.EndWithPathSeperator(patchDescription.PatchVersion.MainPatchGuid.ToUpper())+ Filesystem.EndWithPathSeperator("PatchInstaller");



            targetDirectory = Filesystem.EndWithPathSeperator(targetDirectory);

            Logger.Instance.LogTraceMessage("Copying torneTec Setup from the temporary folder \"" + sourcePatchInstallerPathFileName + "\" to \"" + targetDirectory + "\".");



            string targetLegalDirPath = Path.Combine(targetDirectory, "Legal");

            targetLegalDirPath = Filesystem.EndWithPathSeperator(targetLegalDirPath);



            DirectoryInfo targetDir = new DirectoryInfo(targetDirectory);

            DirectoryInfo targetLegalDir = new DirectoryInfo(Path.Combine(targetDir.FullName, "Legal"));



            // The updater is only kept on disk when the ARP entry is visible. When it is not
            // visible, the target folder is neither cleared nor filled, and
            // sourcePatchInstallerFileInfo keeps pointing at the temporary folder.
            if (patchDescription.Arp.Visible)

            {

                try

                {

                    // delete all files in target: this clears also a left version of the PatchInstaller.

                    if (targetDir.Exists)

                    {

                        // Read-only flags are cleared before each delete because FileInfo.Delete
                        // throws UnauthorizedAccessException on a read-only file, which would
                        // abort the whole install with false.
                        FileInfo[] filesInTarget = targetDir.GetFiles("*.*", SearchOption.TopDirectoryOnly);

                        foreach (FileInfo fileInfo in filesInTarget)

                        {

                            fileInfo.IsReadOnly = false;

                            fileInfo.Delete();

                        }

                        if (targetLegalDir.Exists)

                        {

                            FileInfo[] targetLegalDirFiles = targetLegalDir.GetFiles("*.*", SearchOption.TopDirectoryOnly);

                            foreach (FileInfo fi in targetLegalDirFiles)

                            {

                                fi.IsReadOnly = false;

                                fi.Delete();

                            }

                            targetLegalDir.Delete(true);

                        }

                        targetDir.Delete(true);

                        // The pauses after deleting and after recreating give the file system time
                        // to finish; a Delete followed at once by Create on the same path can fail
                        // or leave the folder pending deletion. The Refresh calls that follow drop
                        // the cached Exists state of the DirectoryInfo objects.
                        System.Threading.Thread.Sleep(1000);

                    }



                    targetDir.Refresh();

                    targetDir.Create();

                    targetLegalDir.Refresh();

                    targetLegalDir.Create();

                    System.Threading.Thread.Sleep(1000);



                    targetDir.Refresh();

                    targetLegalDir.Refresh();

                }

                catch (Exception exception)

                {

                    Logger.Instance.LogErrorMessage("Could not clear up installation directory of PatchInstaller. Reason: " + exception.Message);

                    Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exception));

                    return false;

                }

            }



            string postMsiActionPathFileName = Filesystem.EndWithPathSeperator(patchDescription.TemporaryDirectory.ToString()) + @"CustomInstall.bat";



            if (patchDescription.Arp.Visible)

            {

                // copy the MergedPatchInstaller and "post msi" action to the target location

                try

                {

                    // copy the PatchInstaller

                    FileInfo[] fileInfosSource = sourceDir.GetFiles("*.*", SearchOption.TopDirectoryOnly);

                    foreach (FileInfo fileInfoSource in fileInfosSource)

                    {

                        Logger.Instance.LogTraceMessage("Copy: \"" + fileInfoSource.FullName + "\" to \"" + targetDirectory + "\"." );

                        // The self-extracting archive is skipped. It is matched by a substring of
                        // the full path, so any file whose path contains "sfxArchive.exe" is also
                        // left out.
                        if(!(fileInfoSource.FullName.Contains("sfxArchive.exe")))

                            fileInfoSource.CopyTo(targetDirectory + fileInfoSource.Name, true);

                    }

                 

                    // From here on the ARP entry must point at the copy in the common program
                    // files folder rather than the temporary folder, because the temporary folder
                    // does not outlive this run and a later uninstall from the list of installed
                    // programs needs the updater.
                    sourcePatchInstallerFileInfo = new FileInfo(targetDirectory + "MergedPatchInstaller.exe");



                    DirectoryInfo sourceLegalDirInfo = new DirectoryInfo(Path.Combine(sourceDir.FullName, "Legal"));



                    if (sourceLegalDirInfo.Exists)

                    {

                        FileInfo[] fileInfosSourceLegal = sourceLegalDirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);

                        foreach (FileInfo fileInfoSource in fileInfosSourceLegal)

                        {

                            Logger.Instance.LogTraceMessage("Copy: \"" + fileInfoSource.FullName + "\" to \"" + targetLegalDirPath + "\".");

                            fileInfoSource.CopyTo(targetLegalDirPath + fileInfoSource.Name, true);

                        }

                    }

                }

                catch (Exception exception)

                {

                    Logger.Instance.LogErrorMessage("Could not copy PatchInstaller files. Reason: " + exception.Message);

                    Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exception));

                    return false;

                }

            }



            if (patchDescription.Arp.Visible)

            {

                // check existence of copied PatchInstaller.

                if (sourcePatchInstallerFileInfo == null)
                {

                    Logger.Instance.LogErrorMessage("Could not copy the torneTec Setup \"" + sourcePatchInstallerPathFileName + "\" to \"" + targetDirectory + "\". Will not install the patch");
                    return false;

                }

                if (!sourcePatchInstallerFileInfo.Exists)
                {
                    Logger.Instance.LogErrorMessage("Could not find \"" + sourcePatchInstallerFileInfo.FullName + "\" in target directory. Will not install the patch");
                    return false;

                }

            }


            // Now do the normal patch install



            // Install first all new products

            Logger.Instance.LogTraceMessage(string.Format("Installing \"{0}\" MSI patches.", patchToUse.Files.MsiPatchFile.Count));

            SetProgressMessage(Resources.BackgroundWindow_Activity_WaitMSI);

            // Blocks until no other MSI transaction is running, because a second msiexec session
            // would fail while one is active; the arguments are passed as 1 and 60, and their
            // meaning is defined by MsiInProgress.
            MsiInProgress.PollIsNoMsiInProgress(1, 60);

            SetProgressMessage(Resources.BackgroundWindow_Activity_InstallingPatch);

            List<MsiProductCodePatchGuidPair> installedPatches;

            try

            {



                Logger.Instance.LogInfoMessage(Resource.PatchInstaller_Install_Installing_update___);

                // Exceptions from InstallPatch are turned into a false result, so no ARP entry is
                // written for a partly failed install.
                installedPatches = InstallPatch(patchToUse, patchDescription.MsiPatchFilesOnDisk, mainProductToPatch);

            }

            catch (Exception exception)

            {

                Logger.Instance.LogErrorMessage("Error installing MSI patches from patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\" for product \"" + mainProductToPatch.RegistryKeyName + "\". Reason: \"" + exception.Message + "\".");

                Logger.Instance.LogTraceMessage("Stack trace: " + exception.StackTrace);

                return false;

            }



            // A null list means the MSI patches did not install, so no ARP entry is written. An
            // empty list is not treated as a failure and still gets an entry.
            if (installedPatches == null)

            {

                Logger.Instance.LogErrorMessage("Installing the MSI patches failed. Will not create an ARP entry.");

                return false;

            }



            // create an ARP entry

            bool arpCreating = true;

            try

            {

                Logger.Instance.LogInfoMessage(string.Format("{0} MSI patches installed successfully. Create ARP patch entry", installedPatches.Count));

                if (!CreateArpPatchEntry(patchDescription, mainProductToPatch, sourcePatchInstallerFileInfo, installedPatches))

                {

                    Logger.Instance.LogErrorMessage("Could not create the ARP patch entry for patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\", product \"" + mainProductToPatch.RegistryKeyName + "\".");

                    arpCreating = false;

                }

            }

            catch (Exception exception)

            {

                arpCreating = false;

                Logger.Instance.LogErrorMessage("Could not create the ARP patch entry for patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\", product \"" + mainProductToPatch.RegistryKeyName + "\". Reason: \"" + exception.Message + "\".");

                Logger.Instance.LogTraceMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exception));

            }

            // A failed ARP entry does not make Install return false, because the MSI patches are
            // already applied. It is reported through MainResultError and MainResultErrorReported
            // instead, and a message box is shown only when a GUI is in use.
            if (!arpCreating)

            {

                if (!MsCmdLineStates.NoGui)

                {

                    MessageBoxes.UniversalMessageBox(

                        "Could not create the ARP patch entry for patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\", product \"" + mainProductToPatch.RegistryKeyName + "\".",

                        Resources.Title_TornetecPatch,

                        MessageBoxButtons.OK,

                        MessageBoxIcon.Warning,

                        MessageBoxDefaultButton.Button1

                    );

                }

                Logger.Instance.LogWarningMessage("Could not create the ARP patch entry for patch \"" + patchDescription.PatchVersion.MainPatchGuid.ToUpper() + "\", product \"" + mainProductToPatch.RegistryKeyName + "\".");

                MainResultError = true;

                MainResultErrorReported = true;

            }

            BackgroundWindow.ProgressBarIncrement(1);



            SetProgressMessage(Resources.BackgroundWindow_Activity_RegFreeApplicationManifestCollector);



            bool installSuccessful = true;



            // These follow-up steps still run after an ARP failure. Each of them can only turn the
            // result to false; neither one stops the other from running.
            if (!RunRegFreeManifestCollector(mainProductToPatch.InstallLocation))

            {

                Logger.Instance.LogErrorMessage("Running RegFreeApplicationManifestCollector failed after patch install.");

                installSuccessful = false;

            }



            // CustomInstall.bat is optional. It runs only if it was shipped in the temporary
            // folder, and it is looked up there directly, not in the target folder.
            if (!string.IsNullOrEmpty(postMsiActionPathFileName) && File.Exists(postMsiActionPathFileName))

            {

                SetProgressMessage(Resources.BackgroundWindow_Activity_PostMsiActions);

                if (!ExecutePostMspAction(postMsiActionPathFileName))

                {

                    installSuccessful = false;

                }

            }

            return installSuccessful;

        }

        #endregion Install method



        #region Helper method to Install new product



        /// <summary>

        /// Start of this application is only allowed in silent mode and

        /// if a product is already installed. Validation of regfree-applicationmanifest.

        /// </summary>

        /// <returns>

        /// true, if the collector was started or is not needed; false on error.

        /// </returns>

        internal static bool RunRegFreeManifestCollector(string installPath)

        {

            // try to find the location of the tool

            string toolsDirectory = Parser.GetPropertyFromString("DSTOOLSDIR", PropertiesFromRegistry);

            // Without DSTOOLSDIR the tools folder cannot be located. Unlike a missing collector or
            // a missing config file, this counts as a failure.
            if (string.IsNullOrEmpty(toolsDirectory))

            {

                Logger.Instance.LogErrorMessage("DSTOOLSDIR not defined in Properties.");

                return false;

            }

            // Registry property values can be wrapped in quotes, and Path.Combine would keep the
            // quotes inside the resulting path, so File.Exists would fail on it.
            char[] charsToTrim = { '"' };

            installPath = installPath.Trim(charsToTrim);

            toolsDirectory = toolsDirectory.Trim(charsToTrim);

            try

            {

                string regfreeApplicationManifestCollectorExePath = System.IO.Path.Combine(toolsDirectory, "RegFreeApplicationManifestCollector.exe");

                // A missing collector or a missing RFAMCCFG.dat means the step does not apply and
                // returns true. A missing DSPInstExec while both are present means the step cannot
                // run and returns false.
                if (!File.Exists(regfreeApplicationManifestCollectorExePath))

                {

                    Logger.Instance.LogTraceMessage("No RegFreeApplicationManifestCollector.exe installed in " + toolsDirectory + ". Will not be executed.");

                    return true;

                }

                string regFreeApplicationManifestCollectorConfigFile = System.IO.Path.Combine(installPath, @"InstallationSet\Info\RFAMCCFG.dat");

                if (!File.Exists(regFreeApplicationManifestCollectorConfigFile))

                {

                    Logger.Instance.LogTraceMessage("No RFAMCCFG.dat installed in " + installPath + ". Will not be executed.");

                    return true;

                }

                string dSPInstExecPath = System.IO.Path.Combine(toolsDirectory, "DSPInstExec.exe");

                if (!File.Exists(dSPInstExecPath))

                {

                    Logger.Instance.LogErrorMessage("No dSPInstExec installed in " + toolsDirectory + ". Will not be executed.");

                    return false;

                }



                Logger.Instance.LogTraceMessage("Executing RegFreeApplicationManifestCollector");

                StringBuilder arguments = new StringBuilder();

                // The collector is started through DSPInstExec. Both paths are quoted because
                // installation folders usually contain spaces. An example result is: /xns
                // "C:\Tools\RegFreeApplicationManifestCollector.exe" -configfile
                // "D:\Prod\InstallationSet\Info\RFAMCCFG.dat".
                arguments.Append("/xns ");

                arguments.Append("\"");

                arguments.Append(regfreeApplicationManifestCollectorExePath);

                arguments.Append("\"");

                arguments.Append(" -configfile ");

                arguments.Append("\"");

                arguments.Append(regFreeApplicationManifestCollectorConfigFile);

                arguments.Append("\"");

                string argsLine = arguments.ToString();

                Logger.Instance.LogTraceMessage("Argument line: <{0}>", argsLine);



                FileInfo fi = new FileInfo(dSPInstExecPath);

                System.Threading.Thread.Sleep(5000);



                string result;

                // The output and exit code of the collector are not checked. Once it has been
                // launched, the method returns true unless an exception is thrown.
                Execute.ExecuteCommandEx(fi, argsLine, true, out result);

            }

            catch (Exception e)

            {

                Logger.Instance.LogErrorMessage("Error: " + e.Message);

                return false;

            }

            return true;

        }



        #endregion



        #endregion // PatchInstaller mode internal methods

    }

}
