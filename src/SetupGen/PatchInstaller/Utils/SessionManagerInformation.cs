/*
 * Answers two questions for a patch installer from the installation sets read through
 * InstallationInformation: whether one lock condition from the patch description holds, and
 * whether the set at a given root directory is active. Both public methods call
 * InitializeSessionManagerInfo first while IsInitialized is false, and that method fills the
 * shared static InstalledSets only after SessionManagerVersionInformation accepts the installed
 * version. When the version check fails, InstalledSets becomes an empty list and IsInitialized
 * stays false, so each later call repeats the check. CheckLockConditions walks every set, product
 * and extension, and the Level and Action strings decide which versions pass.
 */
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.InstallationInformationAdapter;
using torneTec.SetupGen.Logging;
using torneTec.SessionManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace torneTec.SetupGen.PatchInstaller.Utils
{
    /// <summary>
    /// Has no instances. The two properties below act as a process-wide cache that
    /// InitializeSessionManagerInfo fills and both public methods read.
    /// </summary>
    public static class SessionManagerInformation
    {
        #region Properties
        /// <summary>
        /// Becomes true only after InitializeSessionManagerInfo has loaded and logged every set
        /// without an exception. It stays false after a failed version check or a thrown error.
        /// </summary>
        private static bool IsInitialized { get; set; } = false;

        /// <summary>
        /// Null until the first initialization attempt, an empty list after a failed version check,
        /// and otherwise the list taken from InstallationInformation. Only
        /// InitializeSessionManagerInfo assigns it.
        /// </summary>
        public static IList<InstallationSet> InstalledSets { get; private set; }
        #endregion


        #region Public Methods
        /// <summary>
        /// Returns the verdict for one lock entry. lockEnumLevel selects Setup, Product or Patch,
        /// and lockEnumAction selects the test within that level; any other combination logs an
        /// error and returns false. The set whose shortened Guid equals the shortened lockSetupGuid
        /// counts as the lock's own set. Product tests also match products by lockUniqueName, and
        /// version tests compare extensions with lockXmlVersion. The first product that decides the
        /// lock returns at once; otherwise the last value written to matches is returned.
        /// </summary>
        public static bool CheckLockConditions(ArpMainEntry arpMainEntry, string lockEnumAction, string lockEnumLevel, string lockUniqueName, string lockSetupGuid, string lockXmlVersion)
        {
            // If the helper's result is not a valid version, the Version constructor throws here,
            // before any set is examined.
            var checkVersion = new Version(Text.ShortVersionStringToFullVersionString(lockXmlVersion));

            // Declared outside the set loop, so a set whose Guid is empty is compared using the
            // value left by the previous set.
            var curInstShortGuid = "00000000-0000-0000-0000-00000000000";
            var setupShortGuid = "00000000-0000-0000-0000-00000000000";

            // Result when no branch returns early. NotInstalled, MSVersion and most Patch tests
            // set it to true when a product passes. Product ExactVersion and LSVersion reset it to
            // false after each extension that does not satisfy them.
            var matches = false;

            char[] splitChar1 = {'{', '}'}; // for RegistryKeyName

            var setupExt = new ArpProdExtensions();
            setupExt.FindProductExtensionsArp(arpMainEntry.RegistryKeyName);
            setupExt.FindProductExtensionsInstancesArp("{" + lockSetupGuid + "}");



            // There is no catch in this method, so an exception rethrown by
            // InitializeSessionManagerInfo leaves CheckLockConditions as well.
            if (!IsInitialized)
            {
                InitializeSessionManagerInfo();
            }

            var installedSets = InstalledSets;

            if (!string.IsNullOrEmpty(lockSetupGuid))
            {
                // Drops the last character, so two GUIDs that differ only in their final character
                // count as the same setup. Example: lock ...0001A and set ...0001B both shorten to
                // ...0001 and compare equal.
                setupShortGuid = lockSetupGuid.Substring(0, lockSetupGuid.Length - 1);
            }

            // After a failed version check, InitializeSessionManagerInfo returns without setting
            // IsInitialized, and this second test turns that case into false.
            if (!IsInitialized)
            {
                Logger.Instance.LogErrorMessage("SessionManagerInfo could not be initialized.");
                return false;
            }


            Logger.Instance.LogTraceMessage("Checking Locks: Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);

            // The lock tests run inside the product loop, so a set with no products never reaches
            // them and cannot produce any result.
            foreach (var curInstSet in installedSets)
            {
                if (curInstSet == null)
                {
                    Logger.Instance.LogTraceMessage("Ignoring invalid installation set from SessionManager.");
                    continue;
                }

                // Uses the same shortening as the lock GUID, so the two short forms can be
                // compared with Equals ignoring case.
                if (!string.IsNullOrEmpty(curInstSet.Guid))
                    curInstShortGuid = curInstSet.Guid.Substring(0, curInstSet.Guid.Length - 1);
                Logger.Instance.LogTraceMessage("curInstShortGuid: {0}", curInstShortGuid);

                var curInstId = string.Empty;
                var arpInstId = string.Empty;

                // Both IDs stay empty when the entry has no MainProductCode, and the cross-check
                // below is then ruled out by its first condition.
                if (!string.IsNullOrEmpty(arpMainEntry.MainProductCode))
                {
                    curInstId = arpMainEntry.RegistryKeyName.Trim(splitChar1); // Session Manager ARP ProductGUID (without '{' and '}')
                    arpInstId = arpMainEntry.MainProductCode.Trim(splitChar1); // Installation ARP ProductGUID (without '{' and '}')
                }
                // For Setups without MainProductCode in Arp are Hardware-/MultiSetups: Cross-checker cannot be used.
                if (!string.IsNullOrEmpty(arpMainEntry.MainProductCode) &&
                   arpInstId.StartsWith(curInstShortGuid, StringComparison.OrdinalIgnoreCase) &&
                   (!curInstSet.Guid.Equals(curInstId, StringComparison.OrdinalIgnoreCase))
                   )
                {
                    // Reached when the entry's main product code begins with this set's short Guid
                    // but the set's full Guid differs from the entry's registry key name. Example:
                    // MainProductCode {AB7} and RegistryKeyName {CD9}. The set with Guid AB7
                    // shortens to AB, "AB7" starts with AB, and AB7 is not CD9, so that set is
                    // skipped. The set with Guid CD9 shortens to CD, which "AB7" does not start
                    // with, so it is checked.
                    Logger.Instance.LogTraceMessage("Ignore checking this instance: {0}", curInstSet.Guid);
                    continue;
                }

                // The switch below is re-entered for each product. A continue inside it moves to
                // the next product, and a break ends the switch for this product only.
                foreach (var curProduct in curInstSet.Products)
                {
                    var fullVersion = string.Empty;
                    // The four numeric fields are used when MajorVersion is non-zero; otherwise
                    // the Version string is expanded by the helper. Each extension below uses the
                    // same choice.
                    if (curProduct.MajorVersion != 0)
                    {
                        var major = curProduct.MajorVersion.ToString();
                        var minor = curProduct.MinorVersion.ToString();
                        var service = curProduct.MaintenanceVersion.ToString();
                        var release = curProduct.BuildVersion.ToString();
                        fullVersion = $"{major}.{minor}.{service}.{release}";
                    }
                    else
                    {
                        fullVersion = Text.ShortVersionStringToFullVersionString(curProduct.Version);
                    }

                    var logText = new StringBuilder();
                    // Level and action are matched as exact, case-sensitive strings. Any other
                    // spelling lands in a default branch and fails the lock.
                    switch (lockEnumLevel)
                    {
                        // At this level only the presence of the lock's set counts, but that set
                        // must contain at least one product to be seen.
                        case "Setup":
                            switch (lockEnumAction)
                            {
                                // True at the first product of the lock's set. If that set is
                                // absent, the loop ends and matches is returned.
                                case "Installed":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        Logger.Instance.LogTraceMessage("Found Level: {0}, Action: {1}", lockSetupGuid, lockEnumAction);
                                        return true;
                                    }
                                    else
                                        continue;


                                // Fails as soon as the lock's set is reached. Products of other
                                // sets set matches, so with the lock's set absent the result is
                                // true only when some other set has a product.
                                case "NotInstalled":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockSetupGuid, lockEnumAction);
                                        return false;
                                    }
                                    else
                                    {
                                        matches = true;
                                        continue;
                                    }

                                // At this level, any action other than Installed or NotInstalled
                                // is reported as a description error and fails the lock.
                                default:
                                    {
                                        var text = "Error in PatchDescription.xml: Action: " + lockEnumAction + " not allowed in Level: " + lockEnumLevel;
                                        logText.Append(text);
                                        Logger.Instance.LogErrorMessage(text);

                                        return false;
                                    }
                            }

                        // Both names are required before any action is tried. A single product
                        // without a UniqueName in any set that reaches this point fails the whole
                        // check, even if the lock does not concern it.
                        case "Product":
                            if (string.IsNullOrEmpty(curProduct.UniqueName))
                            {
                                Logger.Instance.LogErrorMessage("Missing SessionManager information: UniqueName in {0}", curProduct);
                                return false;
                            }
                            if (string.IsNullOrEmpty(lockUniqueName))
                            {
                                Logger.Instance.LogErrorMessage("Missing Lock information: UniqueName in {0}", curProduct);
                                return false;
                            }

                            switch (lockEnumAction)
                            {
                                // Passes when the named product in the lock's set has an extension
                                // whose version equals lockXmlVersion. Products of other sets and
                                // products with other names are skipped.
                                case "ExactVersion":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The name comparison is ordinal and case-sensitive,
                                        // unlike the Guid comparisons, which ignore case.
                                        if (!curProduct.UniqueName.Equals(lockUniqueName))
                                            continue;

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var product = new Version(lockXmlVersion);
                                            string ext;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version extension = new Version(ext);
                                            if (extension.CompareTo(product) == 0)
                                            {
                                                Logger.Instance.LogTraceMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return true;
                                            }

                                            // Reset for each extension that fails, so a
                                            // non-matching product leaves false unless a later
                                            // product sets matches again.
                                            matches = false;
                                        }
                                    }
                                    else
                                        continue;
                                    break;

                                case "LSVersion":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!curProduct.UniqueName.Equals(lockUniqueName))
                                            continue;

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var product = new Version(lockXmlVersion);
                                            string ext;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version extension = new Version(ext);
                                            if (extension.CompareTo(product) >= 0)
                                            {
                                                Logger.Instance.LogTraceMessage("Found: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return true;
                                            }

                                            matches = false;
                                        }
                                    }
                                    else
                                        continue;
                                    break;

                                // Caps the named product in the lock's set: an extension above
                                // lockXmlVersion fails the lock, while an equal or lower one keeps
                                // matches true. Products of other sets, and other names in the
                                // lock's set, only set matches to true.
                                case "MSVersion":
                                    if (!curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        matches = true;
                                        continue;
                                    }
                                    else // this is our setup
                                    {
                                        if (curProduct.UniqueName.Equals(lockUniqueName))
                                        {
                                            foreach (var curExt in curProduct.Extensions)
                                            {
                                                var product = new Version(lockXmlVersion);
                                                string ext;
                                                if (curExt.MajorVersion != 0)
                                                {
                                                    ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                                }
                                                else
                                                {
                                                    ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                                }
                                                System.Version extension = new Version(ext);
                                                if (extension.CompareTo(product) > 0)
                                                {
                                                    Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                    return false;
                                                }

                                                matches = true;
                                            }
                                        }
                                        else
                                            matches = true;
                                    }
                                    break;

                                // Unlike the Setup level, the product must be absent from every
                                // other set. A product of another set with the lock's UniqueName
                                // fails the lock, and products of the lock's own set only set
                                // matches.
                                case "NotInstalled":
                                    if (!curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (curProduct.UniqueName.Equals(lockUniqueName))
                                        {
                                            Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                            return false;
                                        }

                                        matches = true;
                                    }
                                    else // this is our setup
                                    {
                                        matches = true;
                                        continue;
                                    }
                                    break;

                                // True at the first product in the lock's set whose UniqueName
                                // equals lockUniqueName. Versions are not compared.
                                case "Installed":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!curProduct.UniqueName.Equals(lockUniqueName))
                                            continue;
                                        Logger.Instance.LogTraceMessage("Found Level: {0}, LevelAction {1}", lockEnumLevel, lockEnumAction);
                                        return true;
                                    }
                                    else
                                        continue;

                                default:
                                    {
                                        var text = "Error in PatchDescription.xml: Action: " + lockEnumAction + " not allowed in Level: " + lockEnumLevel;
                                        logText.Append(text);
                                        Logger.Instance.LogErrorMessage(text);
                                        return false;
                                    }
                            }
                            break;

                        // Patch tests look at every product of the lock's set without checking
                        // UniqueName, comparing each of its extensions with lockXmlVersion.
                        // Products of other sets only set matches to true, except under Installed.
                        case "Patch":
                            switch (lockEnumAction)
                            {
                                // Fails when any extension of any product in the lock's set is
                                // above lockXmlVersion.
                                case "MSVersion":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase)) // our setup, patch has to fail
                                    {
                                        // A null or empty Extensions list counts as passing and
                                        // moves on to the next product.
                                        if (curProduct.Extensions == null || curProduct.Extensions.Count < 1)
                                        {
                                            Logger.Instance.LogTraceMessage("OK: No extension installed for Product: {0}.", curProduct.UniqueName);
                                            matches = true;
                                            continue;
                                        }

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var patchVersion = new Version(lockXmlVersion);
                                            string ext;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version instVersion = new Version(ext);
                                            if (instVersion.CompareTo(patchVersion) > 0)
                                            {
                                                Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return false;
                                            }

                                            matches = true;
                                        }
                                    }
                                    else
                                        matches = true;
                                    break;

                                case "LSVersion":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase)) // our setup, patch has to fail
                                    {
                                        if (curProduct.Extensions == null || curProduct.Extensions.Count < 1)
                                        {
                                            Logger.Instance.LogTraceMessage("OK: No extension installed for Product: {0}.", curProduct.UniqueName);

                                            matches = true;
                                            continue;
                                        }

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var patchVersion = new Version(lockXmlVersion);
                               
                                            string instVersionText;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                instVersionText = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                instVersionText = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version instVersion = new Version(instVersionText);

                                            if (instVersion.CompareTo(patchVersion) < 0)
                                            {
                                                Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return false;
                                            }

                                            matches = true;
                                        }
                                    }
                                    else
                                        matches = true;
                                    break;

                                // Fails when any extension equals lockXmlVersion. The four-part
                                // rule noted for Product ExactVersion applies to this equality
                                // too.
                                case "NotExactVersion":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase)) // our setup, patch has to fail
                                    {
                                        if (curProduct.Extensions == null || curProduct.Extensions.Count < 1)
                                        {
                                            Logger.Instance.LogTraceMessage("OK: No extension installed for Product: {0}.", curProduct.UniqueName);
                                            matches = true;
                                            continue;
                                        }

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var comparand = new Version(lockXmlVersion);
                                            string ext;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version extension = new Version(ext);

                                            if (extension.CompareTo(comparand) == 0)
                                            {
                                                Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return false;
                                            }

                                            matches = true;
                                        }
                                    }
                                    else
                                        matches = true;
                                    break;

                                // The only Patch action that can return true at once, when an
                                // extension in the lock's set equals lockXmlVersion. It never
                                // writes matches, so without an equal extension the result is
                                // whatever earlier products left.
                                case "Installed":
                                    if (!curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase))
                                        continue;
                                    else
                                    {
                                        if (curProduct.Extensions == null || curProduct.Extensions.Count < 1)
                                            Logger.Instance.LogTraceMessage("Product: <{0}> has no extensions .", curProduct.UniqueName);
                                        else
                                        {
                                            foreach (var curExt in curProduct.Extensions)
                                            {
                                                var comparand = new Version(lockXmlVersion);
                                                string ext;
                                                if (curExt.MajorVersion != 0)
                                                {
                                                    ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                                }
                                                else
                                                {
                                                    ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                                }
                                                System.Version extension = new Version(ext);

                                                if (extension.CompareTo(comparand) == 0)
                                                {
                                                    Logger.Instance.LogTraceMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                    break;


                                // Tests the same condition as NotExactVersion: an extension in the
                                // lock's set equal to lockXmlVersion fails the lock.
                                case "NotInstalled":
                                    if (curInstShortGuid.Equals(setupShortGuid, StringComparison.OrdinalIgnoreCase)) // our setup, patch has to fail
                                    {
                                        if (curProduct.Extensions == null || curProduct.Extensions.Count < 1)
                                        {
                                            Logger.Instance.LogTraceMessage("OK: No extension installed for Product: {0}.", curProduct.UniqueName);
                                            matches = true;
                                            continue;
                                        }

                                        foreach (var curExt in curProduct.Extensions)
                                        {
                                            var comparand = new Version(lockXmlVersion);
                                            string ext;
                                            if (curExt.MajorVersion != 0)
                                            {
                                                ext = $"{ curExt.MajorVersion}.{curExt.MinorVersion}.{curExt.MaintenanceVersion}.{curExt.BuildVersion}";
                                            }
                                            else
                                            {
                                                ext = Text.ShortVersionStringToFullVersionString(curExt.Version);
                                            }
                                            System.Version extension = new Version(ext);

                                            if (extension.CompareTo(comparand) == 0)
                                            {
                                                Logger.Instance.LogWarningMessage("Found Level: {0}, Action: {1}", lockEnumLevel, lockEnumAction);
                                                return false;
                                            }

                                            matches = true;
                                        }
                                    }
                                    else
                                        matches = true;
                                    break;

                                default:
                                    {
                                        var text = string.Format("Error in PatchDescription.xml: Action: {0} not allowed in Level: {1}", lockEnumAction, lockEnumLevel);
                                        logText.Append(text);
                                        Logger.Instance.LogErrorMessage(text);
                                        return false;
                                    }
                            }
                            break;

                        // An unknown level fails at the first product reached. When no set has any
                        // product, the method returns false through matches without logging this
                        // error.
                        default:
                            {
                                var text = string.Format("Error in PatchDescription.xml: Action: {0} not allowed with Level: {1}", lockEnumAction, lockEnumLevel);
                                logText.Append(text);
                                Logger.Instance.LogErrorMessage(text);
                                return false;
                            }
                    }
                }
            }
            // Reached only when no product decided the lock. The result is false when no set had
            // products or every set was skipped.
            return matches;
        }

        /// <summary>
        /// Finds the set whose RootDirectory equals installPath ignoring case and returns its
        /// IsActive flag. Paths must match exactly as written, including separators and trailing
        /// characters. Failures return false and are explained in errorMessage. Exceptions,
        /// including those rethrown by initialization, are caught and logged.
        /// </summary>
        public static bool IsActiveSet(string installPath, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (!IsInitialized)
                {
                    InitializeSessionManagerInfo();
                }

                // After a failed version check, InstalledSets is an empty list rather than null,
                // so that case ends with the not-found message instead of this one.
                if (InstalledSets == null)
                {
                    errorMessage = "Could not get InstallationSets. Maybe torneTec Installation Manager is missing.";
                    return false;
                }
                foreach (var curInstSet in InstalledSets)
                {
                    // The first matching set wins when several share a root directory.
                    if (curInstSet.RootDirectory.Equals(installPath, StringComparison.OrdinalIgnoreCase))
                    {
                        errorMessage = string.Empty;
                        return curInstSet.IsActive;
                    }

                }

                // No set matched, so execution falls through to the final return false.
                errorMessage = "Install path not found: " + installPath;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not get IsActive Set information!";
                Logger.Instance.LogErrorMessage(errorMessage);
                Logger.Instance.LogErrorMessage("Reason: {0}", ex.Message);
                return false;
            }
            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The version check runs outside the try, so an exception from it propagates without the
        /// fatal log below.
        /// </summary>
        private static void InitializeSessionManagerInfo()
        {
            // When the version check fails, InstalledSets is emptied and nothing is loaded.
            if (!SessionManagerVersionInformation.CheckValidSessionManagerVersion(string.Empty))
            {
                Logger.Instance.LogWarningMessage("CheckValidSessionManagerVersion returned false.");
                // IsInitialized is left false, so the next public call repeats this check.
                InstalledSets = new List<InstallationSet>();
                return;
            }

            Logger.Instance.LogTraceMessage("CheckValidSessionManagerVersion returned true.");

            try
            {
                // InstallationSetsList is read several times below; if it is null, the exception
                // is raised inside the try, logged and rethrown.
                var instInfo = new InstallationInformation();

                Logger.Instance.LogTraceMessage("Found {0} Sets.", instInfo.InstallationSetsList.Count);

                // This loop only logs and clamps values; it skips no set and decides nothing.
                foreach (var installationSet in instInfo.InstallationSetsList)
                {
                    Logger.Instance.LogTraceMessage("Found torneTec Installations.");

                    var instGuid = installationSet.Guid;
                    Logger.Instance.LogTraceMessage("- Installations GUID: {0}", instGuid);


                    var version = installationSet.Version;
                    Logger.Instance.LogTraceMessage("- Setup Version: {0}", version);

                    var buildnr = installationSet.SetupBuildNumber;
                    Logger.Instance.LogTraceMessage("- Setup Build Nr: {0}", buildnr);

                    var active = installationSet.IsActive;
                    Logger.Instance.LogTraceMessage("- Active: {0}", active);

                    foreach (var prd in installationSet.Products)
                    {
                        var uniqName = prd.UniqueName;
                        Logger.Instance.LogTraceMessage("-- Product Unique Name: {0}", uniqName);

                        // Make sure the Versions are valid
                        // ensure version consistency
                        if (prd.MajorVersion < 0)
                            prd.MajorVersion = 0;
                        if (prd.MinorVersion < 0)
                            prd.MinorVersion = 0;
                        if (prd.MaintenanceVersion < 0)
                            prd.MaintenanceVersion = 0;
                        if (prd.BuildVersion < 0)
                            prd.BuildVersion = 0;

                        var prodMajor = prd.MajorVersion.ToString();
                        var prodMinor = prd.MinorVersion.ToString();
                        var prodService = prd.MaintenanceVersion.ToString();
                        var prodRelease = prd.BuildVersion.ToString();
                        Logger.Instance.LogTraceMessage("-- Product Version: " + prodMajor + "." + prodMinor + "." + prodService + "." + prodRelease + "");

                        foreach (var ext in prd.Extensions)
                        {
                            Logger.Instance.LogTraceMessage("--- " + ext.Kind);
                            Logger.Instance.LogTraceMessage(string.Format("--- {0}", ext.HotFixLevel));
                            Logger.Instance.LogTraceMessage("--- {0}.{1}.{2}.{3}", ext.MajorVersion, ext.MinorVersion, ext.MaintenanceVersion, ext.BuildVersion);
                        }
                    }
                }

                // Both assignments come after the loop, so an exception while logging leaves
                // IsInitialized false and InstalledSets unchanged, and the next call starts over.
                IsInitialized = true;
                InstalledSets = instInfo.InstallationSetsList;
            }
            catch (System.Exception exception)
            {
                Logger.Instance.LogFatalMessage("Exception: \"" + exception.Message + "\".");
                Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(exception));
                // CheckLockConditions lets this exception pass to its caller, while IsActiveSet
                // catches it and returns false.
                throw;
            }
        }
        #endregion
    }
}
