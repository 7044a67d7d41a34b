using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Helpers.Arp.Exceptions;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Logging;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// Represents the main Uninstall entry of an installed release. It holds the MSI product codes
    /// recorded in torneTecCreated, and it reads and writes per-feature reference counts and
    /// referenced releases directly under that key in HKLM.
    /// </summary>
    public class ArpMainEntry : ArpEntry, IArpMainEntry
    {
        private const string RefCountPrefix = "RefCount#";
        private const string ReferencedReleases = "ReferencedReleases";

        public List<string> InstalledMsiProductCodes { get; } = new List<string>();
        private List<string> referencedReleasesList;

        /// <summary>
        /// Constructor for ARP entry with all properties that must be written to registry
        /// </summary>
        /// <param name="mainKeyName">Product code of the main product for which the ARP entry contains all information.</param>
        /// <param name="values">The registry values for this ARP registry key.</param>
        /// <param name="msiProductCodes">Product codes of the installed MSI files.</param>
        /// <exception cref="ArgumentNullException">One of the parameters is null.</exception>
        /// <exception cref="ArgumentException">"mainKeyName" is empty.</exception>
        public ArpMainEntry(string mainKeyName, IDictionary<string, string> values, IEnumerable<string> msiProductCodes)
            : base(mainKeyName, values)
        {
            if (msiProductCodes == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterProductCodesNotNull);
                throw new ArgumentNullException(nameof(msiProductCodes), Resources.Error_ParameterProductCodesNotNull);
            }
            Logger.Instance.LogTraceMessage("Creating new ArpMainEntry object. {0} values.", values.Count);
            InstalledMsiProductCodes.AddRange(msiProductCodes);
        }

        /// <summary>
        /// Constructor that reads all essential values from registry. Throws an exception if the needed ARP entry does not exit.
        /// </summary>
        /// <param name="mainKeyName">Product code of the main product for which the ARP entry contains all information.</param>
        /// <exception cref="ArgumentNullException">"mainKeyName" is null.</exception>
        /// <exception cref="ArgumentException">"mainKeyName" is empty.</exception>
        /// <exception cref="ArpAccessException">The ARP entry for "mainKeyName" doesn't exist in the registry.</exception>
        public ArpMainEntry(string mainKeyName)
            : base(mainKeyName)
        {
            // These checks run after the base constructor has already received mainKeyName.
            if (mainKeyName == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterArpMainKeyNameNotNull);
                throw new ArgumentNullException(nameof(mainKeyName), Resources.Error_ParameterArpMainKeyNameNotNull);
            }
            if (string.Empty == mainKeyName)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterArpMainKeyNameNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterArpMainKeyNameNotEmpty, nameof(mainKeyName));
            }
            // When the key does not exist, the object is still built with an empty product code
            // list instead of throwing. Callers check RegKeyExists to detect this.
            if (RegKeyExists == false)
            {
                Logger.Instance.LogInfoMessage("Can't extract the product codes of the installed MSI files from the TornetecCreatedKey, because an ARP registry key for product id \"{0}\" does not exist.", mainKeyName);
                return;
            }
            try
            {
                // A present but empty torneTecCreated value, and a missing one, are both treated
                // as errors. The key is then not considered an entry created by this code.
                if (TornetecCreated != null)
                {
                    if (TornetecCreated.Length == 0)
                    {
                        Logger.Instance.LogFatalMessage("ARP registry key \"{0}\" value \"{1}\" is empty: can't get the MSI product codes of the installed MSI files.", RegistryKeyName, "torneTecCreated");
                        throw new ArpAccessException(
                            $"ARP registry key \"{RegistryKeyName}\" value \"torneTecCreated\" is empty: can't get the MSI product codes of the installed MSI files.");
                    }
                    // Only GUIDs wrapped in parentheses are taken, so the leading timestamp
                    // written by WriteArpEntryToRegistry is skipped. For example, "2024-01-05
                    // 10:30 ({A...})({B...})" yields two product codes in their stored order.
                    var mc = Regex.Matches(TornetecCreated, @"\((?<ProductCode>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}\})\)");
                    foreach (Match match in mc)
                    {
                        InstalledMsiProductCodes.Add(match.Groups["ProductCode"].Captures[0].ToString());
                    }
                }
                else
                {
                    Logger.Instance.LogErrorMessage("ARP registry key \"{0}\" value \"{1}\" is missing: can't get the MSI product codes of the installed MSI files.", RegistryKeyName, "torneTecCreated");
                    throw new ArpAccessException(
                            $"ARP registry key \"{RegistryKeyName}\" value \"torneTecCreated\" is missing: can't get the MSI product codes of the installed MSI files.");
                }
            }
            catch (ArpAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Can't get the MSI product codes of the installed MSI files from the ARP registry key {0}, exception: \"{1}\".", RegistryKeyName, ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArpAccessException($"Can't get the MSI product codes of the installed MSI files from the ARP registry key {RegistryKeyName}.", ex);
            }
        }

        /// <summary>
        /// Protected Constructor for ease of testing.
        /// </summary>
        protected ArpMainEntry()
        {
        }

        /// <summary>
        /// The torneTec DvdId of the installed release
        /// </summary>
        public string DsDvdId
        {
            get
            {
                return Values.ContainsKey("dSPACEDVDId")
                    && RegistryValueKind.String == Values["dSPACEDVDId"].kind
                    && Values["dSPACEDVDId"].data != null
                    ? (string)Values["dSPACEDVDId"].data
                    : null;
            }
        }

        /// <summary>
        /// The pre-release value of the installed release
        /// </summary>
        public string PreRelease
        {
            get
            {
                return Values.ContainsKey("PreRelease")
                    && RegistryValueKind.String == Values["PreRelease"].kind
                    && Values["PreRelease"].data != null
                    ? (string)Values["PreRelease"].data
                    : null;
            }
        }

        public string CreationTimestamp
        {
            get
            {
                return Values.ContainsKey("CreationTimestamp")
                    && RegistryValueKind.String == Values["CreationTimestamp"].kind
                    && Values["CreationTimestamp"].data != null
                    ? (string)Values["CreationTimestamp"].data
                    : null;
            }
        }

        /// <summary>
        /// The version is recomputed on each access, which may query Windows Installer, and it can
        /// be null.
        /// </summary>
        public override MsiVersion Version
        {
            get
            {
                return this.GetVersionInfo();
            }
        }

        #region Methods


        /// <summary>
        /// Creates new ArpMainEntry objects representing all installed instances of the given main product.
        /// </summary>
        /// <param name="mainProductCode">The product code of the main product (product code of the main installer).</param>
        /// <returns>The list of ArpMainEntry objects.</returns>
        public static List<ArpMainEntry> GetAllInstalledInstances(string mainProductCode)
        {
            List<ArpMainEntry> result = new List<ArpMainEntry>();
            if (mainProductCode == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterMainProductCodeNotNull);
                throw new ArgumentNullException(nameof(mainProductCode), Resources.Error_ParameterMainProductCodeNotNull);
            }
            if (string.Empty == mainProductCode)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterMainProductCodeNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterMainProductCodeNotEmpty, nameof(mainProductCode));
            }
            // Instance product codes are derived from the main code, which must therefore end in
            // the hex digit zero. This precondition is enforced before any instance codes are
            // generated.
            if (!InstanceGuids.CheckLastDigitForZero(mainProductCode))
            {
                Logger.Instance.LogFatalMessage("Parameter mainProductCode \"{0}\" does not have a zero in the last hex digit.", mainProductCode);
                throw new ArgumentException("Parameter mainProductCode \"" + mainProductCode + "\" does not have a zero in the last hex digit.", nameof(mainProductCode));
            }
            Logger.Instance.LogTraceMessage("Trying to create an arp main entry for all possible instances of product \"{0}\".", mainProductCode);
            string[] allInstanceCodes = InstanceGuids.CreateInstanceProductCodes(mainProductCode);
            foreach (string instanceProductCode in allInstanceCodes)
            {
                ArpMainEntry curInstance;
                // Any failure while reading an instance, such as a missing torneTecCreated value,
                // only excludes that instance from the result. It is not an error for the whole
                // search.
                try
                {
                    curInstance = new ArpMainEntry(instanceProductCode);
                }
                catch (Exception)
                {
                    // No valid arp entry found, set null
                    curInstance = null; 
                }
                // A missing key does not throw in the constructor, so RegKeyExists must be checked
                // as well as null.
                if (curInstance != null && curInstance.RegKeyExists)
                {
                    Logger.Instance.LogTraceMessage("Instance \"{0}\" exists.", curInstance.RegistryKeyName);
                    result.Add(curInstance);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks if the instance product code exists in the registry.
        /// The instance product code must be already known because it is read from the associated MSI files.
        /// </summary>
        /// <param name="instanceProductCode">The instance product code parameter.</param>
        /// <returns>True if the instance is installed.</returns>
        public static bool IsProductInstanceInstalled(string instanceProductCode)
        {
            if (string.IsNullOrEmpty(instanceProductCode))
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterInstanceProductCodeNotNullOrEmptty);
                // Both null and empty input raise ArgumentNullException here, unlike the separate
                // null and empty checks in the other methods.
                throw new ArgumentNullException(nameof(instanceProductCode), Resources.Error_ParameterInstanceProductCodeNotNullOrEmptty);
            }
            ArpMainEntry curInstance;
            try
            {
                // A construction failure and a missing key both count as "not installed"; no
                // exception reaches the caller.
                curInstance = new ArpMainEntry(instanceProductCode);
            }
            catch (Exception)
            {
                // No valid arp entry found, set null
                curInstance = null;
            }
            if (null == curInstance || !curInstance.RegKeyExists)
            {
                return false;
            }
            Logger.Instance.LogTraceMessage("Instance \"{0}\" installed.", curInstance.RegistryKeyName);
            return true;
        }
        
        #region Writing of ArpEntries
        /// <summary>
        /// Writes the registry entry with all values of this instance to registry.
        /// </summary>
        /// <param name="bootstrapperPath">The path of the bootstrapper (with .exe extension).</param>
        public string WriteArpEntryToRegistry(string bootstrapperPath)
        {
            if (bootstrapperPath == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterBootStrapperPathNotNull);
                throw new ArgumentNullException(nameof(bootstrapperPath), Resources.Error_ParameterBootStrapperPathNotNull);
            }
            if (string.Empty == bootstrapperPath)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterBootStrapperPathNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterBootStrapperPathNotEmpty, nameof(bootstrapperPath));
            }
            FileInfo bootstrapperFileInfo;
            try
            {
                bootstrapperFileInfo = new FileInfo(bootstrapperPath);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't get FileInfo object for file \"{0}\", exception: \"{1}\".", bootstrapperPath, ex.Message);
                throw new ArgumentException("Can't get FileInfo object for file \"" + bootstrapperPath + "\".", nameof(bootstrapperPath), ex);
            }
            // The bootstrapper must already exist, because its full path is embedded in the
            // ModifyPath and UninstallString commands.
            if (!bootstrapperFileInfo.Exists)
            {
                Logger.Instance.LogFatalMessage("The bootstrapper \"{0}\" must be an existing file.", bootstrapperPath);
                throw new ArgumentException("The bootstrapper \"" + bootstrapperPath + "\" must be an existing file.", nameof(bootstrapperPath));
            }

            Logger.Instance.LogTraceMessage("Writing main ARP registry key \"{0}\". Used bootstrapper: \"{1}\"", RegistryKeyName, bootstrapperPath);
            try
            {
                //
                // Create and write the new string value for the list of installed MSIs
                //
                DateTime nowTS = DateTime.Now;
                // The stored value is a "yyyy-MM-dd HH:mm " timestamp followed by each product
                // code in parentheses, with no separator between them. The constructor that reads
                // the registry depends on this format to parse the codes back.
                StringBuilder productCodes = new StringBuilder(nowTS.ToString("yyyy-MM-dd HH:mm "));
                foreach (var curItem in InstalledMsiProductCodes)
                {
                    productCodes.Append("(");
                    productCodes.Append(curItem);
                    productCodes.Append(")");
                }
                Logger.Instance.LogTraceMessage("New value: \"{0}\" = \"{1}\".", "torneTecCreated", productCodes);
                // Values is updated in memory first. Nothing is persisted until the call to
                // WriteArpEntryToRegistry() below.
                Values["torneTecCreated"] = new RegistryData(RegistryValueKind.String, productCodes.ToString());

                // Create the values for ModifyPath and UninstallString
                string modifyPath = $"{bootstrapperFileInfo.FullName} --modify \"{RegistryKeyName}\"";
                // Only the key name is quoted. The bootstrapper path is inserted unquoted from
                // FileInfo.FullName.
                string uninstallString = $"{bootstrapperFileInfo.FullName} --uninstall \"{RegistryKeyName}\"";

                // Write the values
                Logger.Instance.LogTraceMessage("Write new ModifyPath value: \"{0}\": \"{1}\".", "ModifyPath", modifyPath);
                Logger.Instance.LogTraceMessage("Write new UninstallString value: \"{0}\": \"{1}\".", "UninstallString", uninstallString);
                Values["ModifyPath"] = new RegistryData(RegistryValueKind.String, modifyPath);
                Values["UninstallString"] = new RegistryData(RegistryValueKind.String, uninstallString);
    
                // This writes all the values, including the three set above, in a single call. Any
                // failure is wrapped in an ArpAccessException.
                WriteArpEntryToRegistry();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Error creating the registry values for ARP entry \"{0}\", exception: \"{1}\".", RegistryKeyName, ex.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArpAccessException($"Error creating the registry values for ARP entry \"{RegistryKeyName}\".", ex);
            }
            return RegistryKeyName;
        }

        /// <summary>
        /// Deletes the ARP entry from the registry.
        /// </summary>
        /// <remarks>
        /// Can be called when the ArpMainKeyName property is empty.
        /// Deletes all ARP entries with the same key except the file extension.
        /// Only the main product (not the patches) belongs to the removed main ARP entry, so if all installed products will be removed (uninstalled) then this method must be called <b>after</b> the torneTec main product (bootstrapper) was uninstalled.
        /// </remarks>
        public override void RemoveArpEntryFromRegistry()
        {
            Logger.Instance.LogTraceMessage("Removing ARP entry \"{0}\".", RegistryKeyName);
            // An empty key name would turn the prefix match below into a match for every Uninstall
            // subkey, so it is rejected first.
            if (string.IsNullOrEmpty(RegistryKeyName))
            {
                Logger.Instance.LogFatalMessage("Can't delete ARP entry, because no valid registryKeyName is set.");
                throw new InvalidOperationException("Can't delete ARP entry, because no valid registryKeyName is set.");
            }
            RegistryKey subKey = null;
            try
            {
                Logger.Instance.LogTraceMessage("Search for key {0}", RegistryKeyName);
                using (var registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    bool arpEntryFound = false;
                    if (registryKey != null)
                    {
                        // The match is a case-insensitive prefix match, so every subkey whose name
                        // begins with this key name is a candidate. An example is the same key
                        // with a suffix appended. Each candidate is still deleted only if it
                        // carries a torneTecCreated value.
                        var subKeysToRemove = registryKey.GetSubKeyNames().Where(curSubKeyName => curSubKeyName.ToUpper().StartsWith(RegistryKeyName.ToUpper()));
                        // The query is materialised once so that Any() and the loop below do not
                        // enumerate the registry key names twice.
                        subKeysToRemove = subKeysToRemove as string[] ?? subKeysToRemove.ToArray();
                        if (subKeysToRemove.Any())
                        {
                            var toremove = subKeysToRemove.ToList();
                            foreach (string curSubKeyName in toremove)
                            {
                                Logger.Instance.LogTraceMessage($"arpEntryFound true");
                                subKey = registryKey.OpenSubKey(curSubKeyName);

                                arpEntryFound = true;
                                bool tornetecCreatedFound = false;
                                if (subKey != null)
                                {
                                    if (subKey.GetValueNames().
                                        Any(valueName => valueName == "torneTecCreated"))
                                    {
                                        Logger.Instance.LogTraceMessage($"tornetecCreatedFound true");
                                        tornetecCreatedFound = true;
                                    }
                                }
                                // A matching key without a torneTecCreated value is left
                                // untouched. The arpEntryFound flag is still set for it, so the
                                // "nothing to do" trace is not logged in that case.
                                if (!tornetecCreatedFound)
                                {
                                    // don't delete something else than the torneTec ARP registry key
                                    Logger.Instance.LogWarningMessage("Will not delete ARP registry key \"{0}\", because it is not created by the torneTec BootStrapper", RegistryKeyName);
                                    continue;
                                }
                                // The open handle to the subkey is closed before its tree is
                                // deleted. subKey is then reset to null so that the finally block
                                // does not close it a second time.
                                subKey.Close();
                                subKey = null;
                                Logger.Instance.LogTraceMessage("Delete registry SubKeyTree {0}\\{1}.", @"Software\Microsoft\Windows\CurrentVersion\Uninstall", RegistryKeyName);
                                registryKey.DeleteSubKeyTree(curSubKeyName);
                            }
                        }
                    }
                    if (!arpEntryFound)
                    {
                        Logger.Instance.LogTraceMessage("No ARP entry for ArpMainKeyName \"{0}\" found. Nothing to do.", RegistryKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't delete ARP registry key \"{0}\", exception: \"{1}\".", RegistryKeyName, ex.Message);
                throw new ArpAccessException($"Can't delete ARP registry key \"{RegistryKeyName}\".", ex);
            }
            finally
            {
                subKey?.Close();
            }
        }
        #endregion


        /// <summary>
        /// Reads the MSI version information from the registry or uses MsiGetProductInfo INSTALLPROPERTY_VERSIONSTRING if value does not exist.
        /// </summary>
        /// <returns>The MsiVersion object.</returns>
        public override MsiVersion GetVersionInfo()
        {
            Logger.Instance.LogTraceMessage("ArpMainEntry: Get version info for main product \"{0}\".", RegistryKeyName);
            // An object built by the protected constructor, or for a key that does not exist, has
            // no values and yields a null version.
            if (Values == null || Values.Count == 0)
            {
                Logger.Instance.LogErrorMessage("ArpMainEntry: No values found. Object not initialized?");
                return null;
            }
            RegistryData rdVersionInfo;
            string versionInfoStr;
            try
            {
                // Try to use MainProductVersion value
                if (Values.TryGetValue("MainProductVersion", out rdVersionInfo)
                    && RegistryValueKind.String == rdVersionInfo.kind
                    && rdVersionInfo.data != null
                    && ((string)rdVersionInfo.data).Length != 0)
                {
                    versionInfoStr = (string)rdVersionInfo.data;
                    Logger.Instance.LogTraceMessage("ArpMainEntry: Using version info from registry value \"{0}\": \"{1}\".", "MainProductVersion", versionInfoStr);
                    return new MsiVersion(versionInfoStr);
                }
                // Try to use MsiGetProductInfo INSTALLPROPERTY_VERSIONSTRING with first MSI productcode
                Logger.Instance.LogTraceMessage("ArpMainEntry: Using (MSI Productcode) version info from installed MSI with GUID \"{0}\".", InstalledMsiProductCodes[0]);
                uint result = MsInstallerComInterop.MsiGetProductInfo(InstalledMsiProductCodes[0], MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out versionInfoStr);
                // 1605 is ERROR_UNKNOWN_PRODUCT. It is treated as "not installed" and returns null
                // instead of raising, unlike the other non-zero results.
                if (result == 1605)
                {
                    // ERROR_UNKNOWN_PRODUCT
                    // No product installed for the specified product code.
                    Logger.Instance.LogDebugMessage("The product \"{0}\" is not installed.", InstalledMsiProductCodes[0]);
                    return null;
                }
                if (result != 0)
                {
                    Logger.Instance.LogErrorMessage("Can't get MSI version of product \"{0}\". Error \"{1}\".", InstalledMsiProductCodes[0], result);
                    throw new ArpAccessException($"Can't get MSI version of product \"{InstalledMsiProductCodes[0]}\". Error \"{result}\".");
                }
                if (string.IsNullOrEmpty(versionInfoStr))
                {
                    Logger.Instance.LogErrorMessage("The MSI version of product \"{0}\" is null or empty.", InstalledMsiProductCodes[0]);
                    throw new ArpAccessException($"The MSI version of product \"{InstalledMsiProductCodes[0]}\" is null or empty.");
                }
                return new MsiVersion(versionInfoStr);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("ArpMainEntry: Neither value \"{0}\" nor msi porperty INSTALLPROPERTY_VERSIONSTRING could be retrieved or is valid. No version info available.", "MainProductVersion");
                Logger.Instance.LogErrorMessage("Reason: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        ///  Get the refrenceCount value from the registry for a specified feature path (key)
        /// </summary>
        public int GetFeatureRefCountFromRegistry(string featurePath)
        {
            // -1 is returned when the key cannot be opened, the value is missing, or reading
            // fails. A caller cannot tell these cases apart.
            int result = -1;
            // The key is opened read-only. Reference counts are stored as values named "RefCount#"
            // followed by the feature path.
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";
            string valueName = RefCountPrefix + featurePath;

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (installerKey != null)
                    {
                        // The cast assumes a DWORD value. A value of another kind throws, is
                        // logged, and the method returns -1.
                        result = (int)installerKey.GetValue(valueName, -1);
                        Logger.Instance.LogTraceMessage("RefCount for key <{0}> value <{1}>: Count {2}", keyPath, featurePath, result);
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("No ARP Entry found: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
                Logger.Instance.LogErrorMessage(ex.Message);
            }
            return result;
        }

        /// <summary>
        ///  Get the refrenceCount values from the registry for all features (keys) of this entry
        /// </summary>
        public Dictionary<string, int> GetAllFeatureRefCountsFromRegistry()
        {
            var dict = new Dictionary<string, int>();
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";

            try
            {
                using (var installerKey = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (installerKey != null)
                    {
                        string[] valueNames = installerKey.GetValueNames();
                        foreach (var name in valueNames)
                        {
                            // The prefix check is case-sensitive. Replace removes every occurrence
                            // of the prefix from the name, not only the leading one.
                            if (name.StartsWith(RefCountPrefix))
                            {
                                string featurePath = name.Replace(RefCountPrefix, "");
                                // Each count is read again through a separate registry open, so
                                // the result reflects the registry at the time of each read.
                                int feartureRefCount = GetFeatureRefCountFromRegistry(featurePath);
                                dict[featurePath] = feartureRefCount;
                            }
                        }
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("No ARP Entry found: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
                // A failure anywhere discards the counts collected so far and returns an empty
                // dictionary, never null.
                return new Dictionary<string, int>();
            }
            return dict;
        }

        private Dictionary<string, int> featureRefCounts;
        public Dictionary<string, int> FeatureRefCounts
        {
            get
            {
                // A null backing field reads the registry on every access. Nothing is cached until
                // a caller assigns a dictionary to the setter.
                return featureRefCounts ?? GetAllFeatureRefCountsFromRegistry();
            }
            set { featureRefCounts = value; }
        }

        /// <summary>
        /// Increment the refrenceCount value in the registry for a specified feature path (key)
        /// </summary>
        public void IncrementFeatureRefCountRegistry(string featurePath)
        {
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";
            string valueName = RefCountPrefix + featurePath;

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (installerKey != null)
                    {
                        // A missing value starts at 0, so the first increment stores 1.
                        int oldValue = (int)installerKey.GetValue(valueName, 0);

                        Logger.Instance.LogTraceMessage("Increment RefCount old value: {0}", oldValue);
                        // The read and the write are separate registry calls with no lock between
                        // them.
                        installerKey.SetValue(valueName, oldValue + 1);
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("Failed to open ARP Entry: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
            }
        }

        /// <summary>
        /// Decrement the refrenceCount value in the registry for a specified feature path (key)
        /// </summary>
        public void DecrementFeatureRefCountRegistry(string featurePath)
        {
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";
            string valueName = RefCountPrefix + featurePath;

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (installerKey != null)
                    {
                        int oldValue = (int)installerKey.GetValue(valueName, 0);

                        Logger.Instance.LogTraceMessage("Decrement RefCount value: {0}", oldValue);
                        // A count of 1 or less, including a missing value read as 0, removes the
                        // value entirely instead of storing 0 or a negative number. DeleteValue on
                        // a missing value throws; that exception is only logged.
                        if (oldValue <= 1)
                        {
                            installerKey.DeleteValue(valueName);
                            Logger.Instance.LogTraceMessage("Delete registry value");
                        }
                        else
                        {
                            installerKey.SetValue(valueName, oldValue - 1);
                            Logger.Instance.LogTraceMessage("Decrement RefCount value {0} - new value {1}", oldValue, oldValue - 1);
                        }

                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("Failed to open ARP Entry: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
            }
        }


        /// <summary>
        /// Gets the list of referenced releases (as string) from the ARP main entry in the registry.
        /// </summary>
        /// <returns>A list of strings with the names of the referenced releases. If not existing an empty list will be returned.</returns>
        public List<string> GetReferencedRelasesFromRegistry()
        {
            // A release name containing ';' cannot be stored, because ';' is the separator in the
            // list.
            string[] referencedReleaseList = new string[0];
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (installerKey != null)
                    {
                        // get data form reg
                        char[] separator = new char[1] { ';' };
                        // The value is a ';'-separated list of release names. Empty entries from
                        // doubled or trailing separators are dropped by the Split below.
                        string text = (string)installerKey.GetValue(ReferencedReleases, string.Empty);
                        if (!string.IsNullOrEmpty(text))
                        {
                            Logger.Instance.LogTraceMessage($"ReferencedReleases for <{installerKey.Name}> are: {text}");

                            referencedReleaseList = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage($"No ReferencedReleases for <{installerKey.Name}>");
                        }
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("Failed to open ARP Entry: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
                referencedReleaseList = new string[0];
            }
            // An empty list is returned when the key or value is missing or reading fails, never
            // null.
            return referencedReleaseList.ToList();
        }

        /// <summary>
        /// Gets or sets the List of referenced releases (as string) 
        /// </summary>
        /// <returns></returns>
        public List<string> ReferencedReleaseList
        {
            get
            {
                // As with FeatureRefCounts, the registry is read on every access unless a list has
                // been assigned.
                return referencedReleasesList ?? GetReferencedRelasesFromRegistry();
            }
            set { referencedReleasesList = value; }
        }

        /// <summary>
        /// Written the releasename to the registry
        /// </summary>
        public void SetReferencedReleaseToRegistry(string releaseName)
        {
            // The value is created if it is missing. A name that is already present leaves the
            // value unchanged.
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (installerKey != null)
                    {
                        char[] separator = new char[1] { ';' };
                        string stringValue = (string)installerKey.GetValue(ReferencedReleases, string.Empty);

                        Logger.Instance.LogTraceMessage("ReferencedReleases for <{0}>", keyPath);

                        string[] items = stringValue.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                        bool variableAlreadyExisting = false;

                        foreach (var item in items)
                        {
                            // The comparison is case-sensitive and ordinal, so names that differ
                            // only in case are stored as separate entries.
                            if (item.Equals(releaseName))
                            {
                                variableAlreadyExisting = true;
                                break;
                            }
                        }

                        if (!variableAlreadyExisting)
                        {
                            char[] charsToBeTrimed = new char[1] { ';' };

                            // Trimming before and after the append avoids a leading ';' when the
                            // list is empty. For example, "" becomes "R1", and "R1;" becomes
                            // "R1;R2".
                            var trimmedText = stringValue.Trim(charsToBeTrimed);

                            trimmedText = $"{trimmedText};{releaseName}"; //add without brackets

                            trimmedText = trimmedText.Trim(charsToBeTrimed); //Remove leading or trailing ';'s

                            installerKey.SetValue(ReferencedReleases, trimmedText);
                        }
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("Failed to open ARP Entry: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
            }
        }

        /// <summary>
        /// Removes the releasename from the registry
        /// </summary>
        public void ClearReferencedReleaseFromRegistry(string releaseName)
        {
            string keyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{RegistryKeyName}";

            try
            {
                using (RegistryKey installerKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (installerKey != null)
                    {
                        char[] separator = new char[1] { ';' };
                        string text = (string)installerKey.GetValue(ReferencedReleases, string.Empty);

                        Logger.Instance.LogTraceMessage("ReferencedReleases for <{0}>", keyPath);

                        string[] items = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // Every occurrence of the name is removed. The value is always rewritten,
                        // and an empty list leaves an empty string instead of deleting the value.
                        items = items.Where(val => val != releaseName).ToArray();
                        installerKey.SetValue(ReferencedReleases, string.Join(";", items));
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("Failed to open ARP Entry: <{0}>", keyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
            }
        }

        #endregion

        /// <summary>
        /// This is for display only. Each feature is listed as key and count, followed by each
        /// referenced release.
        /// </summary>
        public override string ToString()
        {
            string display = DisplayName ?? "";
            // Both properties can read the registry when their backing fields are null, so
            // ToString performs registry access.
            if (FeatureRefCounts != null)
            {
                foreach (KeyValuePair<string, int> feature in FeatureRefCounts)
                {
                    display += $" FeatureRefFount: key: {feature.Key}\tvalue: {feature.Value}";
                }
            }
            if (ReferencedReleaseList != null)
            {
                foreach (string releaseName in ReferencedReleaseList)
                {
                    display += $" Referenced Release: {releaseName}";
                }
            }

            return display;
        }

    }
}
