/*
 * Models one Windows installed-programs entry under HKLM
 * Software\Microsoft\Windows\CurrentVersion\Uninstall, built either from a name/string dictionary
 * or by reading an existing registry subkey. Both construction paths fill the shared Values
 * dictionary. The typed getters read from it, and WriteArpEntryToRegistry writes it back with each
 * value's stored kind. The torneTecCreated value acts as an ownership marker: writing replaces an
 * existing key, and removal deletes one, only when that marker is present, and RegKeyExists
 * reports true only for marked keys. RegistryKeyName is held upper case and serves as the subkey
 * name for every registry call and as the MSI product code for version lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Arp.Exceptions;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// An "installed programs" entry under
    /// HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall. Entries carrying the
    /// torneTecCreated value count as created by this installer. Only those are overwritten,
    /// deleted or reported by RegKeyExists.
    /// </summary>
    public class ArpEntry : IArpEntry
    {
        /// <summary>
        /// Holds every value of the entry keyed by value name, each with its RegistryValueKind and
        /// data. A constructor fills it once; afterwards it changes through ChangeStringValue or
        /// through callers using the Values property.
        /// </summary>
        private readonly RegistryDataDictionary values_ = new RegistryDataDictionary();
        /// <summary>
        /// Starts empty, so an instance from the protected constructor has no key name.
        /// RegKeyExists is then false, WriteArpEntryToRegistry returns string.Empty and
        /// RemoveArpEntryFromRegistry throws.
        /// </summary>
        private string arpRegistryKeyName = string.Empty;

        /// <summary>
        /// Builds an entry from plain strings and gives each known name a fixed registry kind. Most
        /// names become String, HelpLink becomes ExpandString, and flags and counters such as
        /// NoModify or EstimatedSize become DWord. Any name not in the list falls through to
        /// String.
        /// </summary>
        public ArpEntry(string mainKeyName, System.Collections.Generic.IDictionary<string, string> values)
        {
            // An empty name is reported as ArgumentNullException too, unlike the registry
            // constructor, which separates null from empty.
            if (string.IsNullOrEmpty(mainKeyName))
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterArpMainKeyNameNotEmpty);
                throw new ArgumentNullException("mainKeyName", Resources.Error_ParameterArpMainKeyNameNotEmpty);
            }
            if (values == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterValuesNotNull);
                throw new ArgumentNullException("values", Resources.Error_ParameterValuesNotNull);
            }
            // An empty dictionary is rejected before any reading, since it could not supply the
            // mandatory DisplayName anyway.
            if (values.Count == 0)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterValuesNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterValuesNotEmpty, "values");
            }

            Logger.Instance.LogTraceMessage("Creating ArpEntry object from dictionary.");
            Logger.Instance.LogTraceMessage(string.Format("Number of entries: {0}.", values.Count));

            // Work with a copy, because ReadStringProperty modifies (deletes entries from) the dictionary which is not expected by the caller.
            Dictionary<string, string> copy = new Dictionary<string, string>(values);

            // Any exception from the reads below is logged and rethrown as ArpAccessException,
            // with the original as inner exception.
            try
            {
                // Each Read call moves one name from copy into Values and removes it from copy,
                // and a name absent from copy is skipped. So the order of calls only decides which
                // kind a name gets. Repeated calls, such as the second INSTANCE, DisplayIcon and
                // DisplayName, find nothing left and do nothing.
                ReadStringProperty(copy, "torneTecCreated");

                ReadStringProperty(copy, "MAINPRODUCTCODE");
                ReadStringProperty(copy, "MainProductVersion");

                ReadStringProperty(copy, "DSTARGETDIR");
                ReadStringProperty(copy, "DisplayName");
                ReadStringProperty(copy, "InstallLocation");
                ReadStringProperty(copy, "DisplayVersion");
                ReadStringProperty(copy, "UninstallString");
                ReadStringProperty(copy, "ModifyPath");
                ReadStringProperty(copy, "ReleaseVersion");
                ReadStringProperty(copy, "DisplayIcon");
                ReadStringProperty(copy, "INSTANCE");
                ReadStringProperty(copy, "InactiveInstance");

                ReadStringProperty(copy, "INSTANCE");

                ReadStringProperty(copy, "DisplayIcon");
                ReadStringProperty(copy, "IconFileName");

                ReadStringProperty(copy, "Publisher");
                ReadStringProperty(copy, "Comments");
                ReadStringProperty(copy, "Contact");
                // HelpLink is the only name stored as ExpandString, so environment variables
                // written in it stay unexpanded in the stored data.
                ReadExpandStringProperty(copy, "HelpLink");
                ReadStringProperty(copy, "HelpTelephone");
                ReadStringProperty(copy, "UrlInfoAbout");
                ReadStringProperty(copy, "UrlUpdateInfo");
                ReadStringProperty(copy, "Readme");
                ReadStringProperty(copy, "InstallDate");
                ReadStringProperty(copy, "DisplayName");
                // NoModify and NoRepair accept yes/no or true/false in any letter case as well as
                // numbers; see ReadDWordProperty for the mapping.
                ReadDWordProperty(copy, "NoModify");
                ReadDWordProperty(copy, "NoRepair");
                ReadStringProperty(copy, "ProductId");

                ReadStringProperty(copy, "AuthorizedCDFPrefix");
                ReadStringProperty(copy, "InstallSource");
                ReadStringProperty(copy, "RegOwner");
                ReadStringProperty(copy, "RegCompany");

                ReadStringProperty(copy, "LocalPackage");

                // Size is stored as a String, while EstimatedSize below is a DWord.
                ReadStringProperty(copy, "Size");

                ReadDWordProperty(copy, "EstimatedSize");
                ReadDWordProperty(copy, "SystemComponent");
                ReadDWordProperty(copy, "Language");
                ReadDWordProperty(copy, "Version");
                ReadDWordProperty(copy, "VersionMajor");
                ReadDWordProperty(copy, "VersionMinor");
                ReadDWordProperty(copy, "WindowsInstaller");

                ReadStringProperty(copy, "ParentDisplayName");
                ReadStringProperty(copy, "ParentKeyName");

                // Whatever is left here has no fixed kind and is stored as String. The keys are
                // first copied into a list because ReadStringProperty removes each key from copy,
                // and removing from a Dictionary while enumerating its Keys collection directly
                // throws InvalidOperationException.
                if (copy.Count != 0)
                {
                    List<string> keys = copy.Keys.ToList();
                    foreach (string key in keys)
                    {
                        ReadStringProperty(copy, key);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Error reading keyValuePairs for ARP entry from the <name,data> dictionary. Reason: \"" + ex.Message + "\".");
                throw new ArpAccessException("Error reading keyValuePairs for ARP entry from the <name,data> dictionary.", ex);
            }

            // DisplayName is the one mandatory value: it must be present, String-kind and
            // non-empty. It can only arrive through ReadStringProperty, so its kind is String
            // here, and in practice this catches a missing name or a null or empty string.
            if (!this.Values.ContainsKey("DisplayName") || RegistryValueKind.String != this.Values["DisplayName"].kind || this.Values["DisplayName"].data == null || ((string)this.Values["DisplayName"].data).Length == 0)
            {
                Logger.Instance.LogFatalMessage("Missing or wrong typed mandatory value \"DisplayName\" in the ARP keyValuePairs <name,data> dictionary.");

                throw new ArpAccessException("Missing mandatory value \"DisplayName\" in the ARP keyValuePairs <name,data> dictionary.");
            }

            // Stored upper case by the setter; for example "{1a2b}" becomes "{1A2B}".
            RegistryKeyName = mainKeyName;
        }

        /// <summary>
        /// Loads the entry from an existing uninstall subkey. A missing or unopenable product key
        /// is not an error: the constructor returns with RegistryKeyName set but Values empty, and
        /// GetVersionInfo then treats the entry as uninitialized. Failure to open the Uninstall
        /// root, or an unexpected error while listing values, raises ArpAccessException.
        /// </summary>
        public ArpEntry(string registryKeyName)
        {
            if (registryKeyName == null)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterArpMainKeyNameNotNull);
                throw new ArgumentNullException("registryKeyName", Resources.Error_ParameterArpMainKeyNameNotNull);
            }
            if (registryKeyName.Length == 0)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterArpMainKeyNameNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterArpMainKeyNameNotEmpty, "registryKeyName");
            }

            Logger.Instance.LogTraceMessage("Reading ARP entry from registry key \"{0}\".", registryKeyName);

            // Set before any registry access, so the instance carries the name even when the key
            // turns out to be absent and the constructor returns early.
            RegistryKeyName = registryKeyName;

            RegistryKey uninstallKey = null;
            RegistryKey productKey = null;

            try
            {
                try
                {
                    // Opened read-only, since this constructor only reads.
                    uninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogFatalMessage("Error accessing ARP registry while checking for existing product key \"{0}\", reason: \"{1}\".", registryKeyName, ex.Message);
                    Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    throw new ArpAccessException("Error accessing ARP registry while checking for existing product key \"" + registryKeyName + "\".", ex);
                }

                if (uninstallKey == null)
                {
                    string msg = @"Can't open ARP root registry key ""Software\Microsoft\Windows\CurrentVersion\Uninstall""";
                    Logger.Instance.LogWarningMessage(msg);
                    throw new ArpAccessException(msg);
                }

                try
                {
                    // Opening the product key can fail for reasons other than absence, for example
                    // missing access rights. Such failures are logged at info level and treated
                    // the same as a product that is not installed.
                    productKey = uninstallKey.OpenSubKey(registryKeyName);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogInfoMessage("Error accessing ARP registry while accessing product key \"" + registryKeyName + "\", reason: \"" + ex.Message + "\".");
                    Logger.Instance.LogInfoMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                    Logger.Instance.LogInfoMessage("Product \"" + registryKeyName + "\" is not installed.");
                    // Returning here still runs the finally block, which closes the Uninstall key.
                    return;
                }

                if (productKey == null)
                {
                    Logger.Instance.LogInfoMessage("ARP properties not initialized, because an ARP registry key for product id \"" + registryKeyName + "\" does not exist.");
                    return;
                }

                // Each value keeps the kind the registry reports, so a later
                // WriteArpEntryToRegistry writes DWord, MultiString or binary values back with
                // their original kinds.
                foreach (string valueName in productKey.GetValueNames())
                {
                    RegistryValueKind kind;
                    object value;

                    try
                    {
                        kind = productKey.GetValueKind(valueName);
                        // DoNotExpandEnvironmentNames keeps ExpandString data such as %SystemRoot%
                        // references literally, so writing it back does not replace the variables
                        // with this machine's paths.
                        value = productKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogErrorMessage("Error reading registry while accessing ARP key \"" + registryKeyName + "\". Reason: \"" + ex.Message + "\".");
                        Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                        kind = RegistryValueKind.Unknown;
                        value = null;
                    }

                    // A value that failed to read arrives here as null and is skipped, so Values
                    // only receives names whose data could be read, and reading continues with the
                    // next name.
                    if (value != null)
                    {
                        Values.Add(valueName, new RegistryData(kind, value));
                    }
                }
            }
            catch (ArpAccessException)
            {
                // ArpAccessException from the root-key checks above is rethrown as is, so the
                // general handler below does not wrap it a second time.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Error reading ARP key for product id \"" + registryKeyName + "\", reason: \"" + ex.Message + "\".");
                throw new ArpAccessException("Error reading ARP key for product id \"" + registryKeyName + "\".", ex);
            }
            finally
            {
                // Closing here covers normal completion, the early returns and every thrown
                // exception.
                if (productKey != null) productKey.Close();
                if (uninstallKey != null) uninstallKey.Close();
            }
        }

        /// <summary>
        /// Leaves Values and the key name empty; derived types can set RegistryKeyName through its
        /// protected setter.
        /// </summary>
        protected ArpEntry() { }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes callers make through it are what
        /// WriteArpEntryToRegistry writes.
        /// </summary>
        public RegistryDataDictionary Values
        {
            get
            {
                return values_;
            }
        }

        public string RegistryKeyName
        {
            get
            {
                // Upper-casing again on read repeats what the setter already did; both ToUpper
                // calls use the current culture.
                return this.arpRegistryKeyName.ToUpper();
            }

            protected set
            {
                // A null value throws NullReferenceException here; both public constructors
                // validate their name before calling this.
                this.arpRegistryKeyName = value.ToUpper();
            }
        }

        public virtual bool RegKeyExists
        {
            get
            {
                // Queries the registry on each read. The result is not cached and does not depend
                // on Values.
                return this.CheckIfRegKeyExists();
            }
        }

        /// <summary>
        /// Returns true only when the key exists and has a torneTecCreated value. A key created by
        /// something else counts as absent. Errors are logged and also yield false.
        /// </summary>
        private bool CheckIfRegKeyExists()
        {
            bool exists = false;

            // The empty-name case applies to entries from the protected constructor, where the
            // name was never set.
            if (string.IsNullOrEmpty(this.RegistryKeyName))
            {
                return false;
            }

            try
            {
                // Opened read-only with the full path, and the using block closes the key on every
                // path.
                using (RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + this.RegistryKeyName, false))
                {
                    if (myKey != null)
                    {
                        // The cast to string means a marker stored with a non-string kind, such as
                        // a DWord, throws InvalidCastException, which the catch logs and turns
                        // into false. WriteArpEntryToRegistry and RemoveArpEntryFromRegistry only
                        // check that the marker name exists, so for such a key they would act
                        // while this property reports false.
                        string value = (string)myKey.GetValue("torneTecCreated");
                        if (value != null)
                        {
                            exists = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
            }

            return exists;
        }

        public virtual MsiVersion Version
        {
            get
            {
                // Computed fresh on each access through the virtual GetVersionInfo, so overrides
                // of that method change this property too.
                return this.GetVersionInfo();
            }
        }

        public virtual bool IsActiveInstance
        {
            get
            {
                // Only the presence of InactiveInstance counts; any data, even "0" or empty, still
                // marks the entry inactive.
                if (!this.Values.ContainsKey("InactiveInstance"))
                {
                    return true;
                }
                return false;
            }
        }

        public virtual string InstallLocation
        {
            get
            {
                // A value with any kind other than String, such as ExpandString, yields null
                // rather than a converted string.
                if (!this.Values.ContainsKey("InstallLocation") || RegistryValueKind.String != this.Values["InstallLocation"].kind || this.Values["InstallLocation"].data == null)
                {
                    return null;
                }
                return (string)this.Values["InstallLocation"].data;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                // Entries from the dictionary constructor start with a non-empty DisplayName;
                // registry-loaded ones may lack it and then return null.
                if (!this.Values.ContainsKey("DisplayName") || RegistryValueKind.String != this.Values["DisplayName"].kind || this.Values["DisplayName"].data == null)
                {
                    return null;
                }
                return (string)this.Values["DisplayName"].data;
            }
        }

        public virtual string UninstallString
        {
            get
            {
                // Returned as stored, with no parsing or environment expansion.
                if (!this.Values.ContainsKey("UninstallString") || RegistryValueKind.String != this.Values["UninstallString"].kind || this.Values["UninstallString"].data == null)
                {
                    return null;
                }
                return (string)this.Values["UninstallString"].data;
            }
        }

        public virtual string MainProductCode
        {
            get
            {
                // Same rule as the other getters: the value must be present, String kind and
                // non-null, otherwise the result is null.
                if (this.Values.ContainsKey("MAINPRODUCTCODE") && RegistryValueKind.String == this.Values["MAINPRODUCTCODE"].kind && this.Values["MAINPRODUCTCODE"].data != null)
                {
                    return (string)this.Values["MAINPRODUCTCODE"].data;
                }

                return null;
            }
        }

        public virtual string TornetecCreated
        {
            get
            {
                // Reads the marker from Values, which may differ from the registry; RegKeyExists
                // checks the registry instead. If this returns null, a key written by
                // WriteArpEntryToRegistry will lack the marker.
                if (!this.Values.ContainsKey("torneTecCreated") || RegistryValueKind.String != this.Values["torneTecCreated"].kind || this.Values["torneTecCreated"].data == null)
                {
                    return null;
                }
                return (string)this.Values["torneTecCreated"].data;
            }
        }

        /// <summary>
        /// Writes Values as a fresh key. An existing marked key is deleted as a whole and
        /// recreated, so values on the old key that are missing from Values are lost. Returns the
        /// upper-case key name on success and string.Empty when no name is set, and throws for a
        /// missing DisplayName or any registry failure.
        /// </summary>
        public string WriteArpEntryToRegistry()
        {
            Logger.Instance.LogTraceMessage("Write ARP entry to registry key \"" + this.RegistryKeyName + "\".");

            if (string.IsNullOrEmpty(this.RegistryKeyName))
            {
                Logger.Instance.LogErrorMessage("No valid ArpMainKeyName for the ARP entry found: can't create the ARP registry key!");
                return string.Empty;
            }

            // This check runs before the try block, so it surfaces as a plain
            // InvalidOperationException rather than ArpAccessException.
            if (!this.Values.ContainsKey("DisplayName") || RegistryValueKind.String != this.Values["DisplayName"].kind || this.Values["DisplayName"].data == null || ((string)this.Values["DisplayName"].data).Length == 0)
            {
                Logger.Instance.LogFatalMessage("Missing or wrong typed mandatory value \"DisplayName\" in the ARP keyValuePairs <name,data> dictionary.");

                throw new InvalidOperationException("Missing or wrong typed mandatory value in the <name,value> dictionary.");
            }

            RegistryKey uninstallKey = null;
            RegistryKey productKey = null;

            try
            {
                try
                {
                    // Open the uninstall registry key
                    uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true);
                    // Opened read-only; the key is only inspected here and then deleted through
                    // the writable parent.
                    productKey = uninstallKey.OpenSubKey(this.RegistryKeyName);
                    if (productKey != null)
                    {
                        // Product registry key already exists:
                        // Check if it is a registry key that was created by this installation (marker: torneTecCreated registry value must exist).
                        // If not, do not overwrite it.

                        bool valueExists = false;
                        // The marker is matched by exact, case-sensitive name, with any kind and
                        // any data.
                        foreach (string valueName in productKey.GetValueNames())
                        {
                            if (valueName == "torneTecCreated")
                            {
                                valueExists = true;
                                break;
                            }
                        }

                        if (!valueExists)
                        {
                            Logger.Instance.LogFatalMessage("Arp entry with ArpMainKeyName \"" + this.RegistryKeyName + "\" already exists, but has no reg-key \"torneTecCreated\".");
                            Logger.Instance.LogFatalMessage("Will not overwrite this ARP entry for ArpMainKeyName \"" + this.RegistryKeyName + "\", because it is not created by the bootstrapper.");

                            // This exception, like every failure in this inner block, is caught
                            // below and rethrown as ArpAccessException, and the outer handler then
                            // wraps it once more.
                            throw new ArpAccessException("Will not overwrite existing ARP entry for ArpMainKeyName \"" + this.RegistryKeyName + "\", because it is not created by the bootstrapper.");
                        }

                        Logger.Instance.LogTraceMessage("Delete existing ARP entry with ArpMainKeyName \"" + this.RegistryKeyName + "\".");
                        try
                        {
                            // The handle is released before its tree is deleted. It is nulled so
                            // that CreateSubKey below can reuse the variable and the finally block
                            // closes only the new key.
                            productKey.Close();
                            productKey = null;
                            uninstallKey.DeleteSubKeyTree(this.RegistryKeyName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogFatalMessage("Can't delete existing ARP registry key \"" + this.RegistryKeyName + "\". Exception \"" + ex.Message + "\"");
                            throw new ArpAccessException("Can't delete existing ARP registry key \"" + this.RegistryKeyName + "\".", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogErrorMessage("Error accessing registry while checking for existing ARP entry \"" + this.RegistryKeyName + "\", reason: \"" + ex.Message + "\".");
                    throw new ArpAccessException("Error accessing registry while checking for existing ARP entry \"" + this.RegistryKeyName + "\".", ex);
                }

                Logger.Instance.LogTraceMessage("Write new ARP registry key \"" + this.RegistryKeyName + "\".");
                // The marker value is written only if Values contains torneTecCreated. Without it
                // the new key counts as foreign, and later writes and removals will refuse it.
                productKey = uninstallKey.CreateSubKey(this.RegistryKeyName);

                // Write the value entries with the appropriate data kind
                foreach (string valueName in this.Values.Keys)
                {
                    Logger.Instance.LogTraceMessage(string.Format("Write value: \"{0}\" = \"{1}\" (type: {2}).", valueName, Values[valueName].data, Values[valueName].kind.ToString()));

                    try
                    {
                        // Each value is written with its stored kind. On the first failure the
                        // partly written key is removed, so no incomplete entry stays in the
                        // uninstall list.
                        productKey.SetValue(valueName, Values[valueName].data, Values[valueName].kind);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogFatalMessage("Can't create registry keyValuePairs for ARP entry \"" + this.RegistryKeyName + "\", reason: \"" + ex.Message + "\".");
                        Logger.Instance.LogFatalMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));

                        // Remove incomplete ARP entry, ignore exceptions, log them only
                        try
                        {
                            // A failure to delete is only logged, so the original SetValue error
                            // is the one thrown.
                            uninstallKey.DeleteSubKeyTree(this.RegistryKeyName);
                        }
                        catch (Exception delEx)
                        {
                            Logger.Instance.LogFatalMessage("Can't delete ARP registry key \"" + this.RegistryKeyName + "\". Exception \"" + delEx.Message + "\"");
                        }

                        throw new ArpAccessException("Can't create registry keyValuePairs for ARP entry \"" + this.RegistryKeyName + "\".", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't create ARP registry key \"" + this.RegistryKeyName + "\", reason: \"" + ex.Message + "\".");
                Logger.Instance.LogFatalMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(ex));
                throw new ArpAccessException("Can't create ARP registry key \"" + this.RegistryKeyName + "\".", ex);
            }
            finally
            {
                if (productKey != null)
                {
                    productKey.Close();
                }
                if (uninstallKey != null)
                {
                    uninstallKey.Close();
                }
            }

            // Returned upper case, which may differ in letter case from the mainKeyName passed in.
            return RegistryKeyName;
        }

        /// <summary>
        /// Deletes the key with its subkeys, but only when it carries the marker. A missing key is
        /// a silent no-op, and a key without the marker raises ArpAccessException.
        /// </summary>
        public virtual void RemoveArpEntryFromRegistry()
        {
            Logger.Instance.LogTraceMessage("Removing ARP entry \"{0}\". V", RegistryKeyName);

            // Unlike WriteArpEntryToRegistry, a missing name here throws instead of returning
            // quietly.
            if (string.IsNullOrEmpty(this.RegistryKeyName))
            {
                Logger.Instance.LogFatalMessage("Can't delete ARP entry, because no valid registryKeyName is set.");
                throw new InvalidOperationException("Can't delete ARP entry, because no valid registryKeyName is set.");
            }

            RegistryKey productKey = null;

            try
            {
                // Opened writable, since DeleteSubKeyTree runs on this key.
                using (RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    var pKeyExists = false;

                    // Subkey names are compared upper-cased on both sides, so a key stored as
                    // {1a2b} matches RegistryKeyName {1A2B}. Finding no match returns without
                    // error.
                    foreach (var subKey in uninstallKey.GetSubKeyNames())
                    {
                        Logger.Instance.LogTraceMessage("Compare subKeyName: {0} with registryKeyName: {1}", this.RegistryKeyName, subKey);

                        if (subKey.ToUpper().Equals(this.RegistryKeyName.ToUpper()))
                        {
                            productKey = uninstallKey.OpenSubKey(this.RegistryKeyName);
                            pKeyExists = true;
                            break;
                        }
                    }

                    if (!pKeyExists)
                    {
                        Logger.Instance.LogTraceMessage("No ARP entry for ArpMainKeyName \"" + this.RegistryKeyName + "\" found. Nothing to do.");
                        return;
                    }


                    // Check if registry key has marker value "torneTecCreated", only delete it then.
                    bool valueExists = false;
                    // Same marker test as in WriteArpEntryToRegistry: only the name counts, with
                    // any kind.
                    foreach (string valueName in productKey.GetValueNames())
                    {
                        if (valueName == "torneTecCreated")
                        {
                            valueExists = true;
                            break;
                        }
                    }

                    if (!valueExists)
                    {
                        Logger.Instance.LogFatalMessage("Will not delete ARP registry key \"{0}\", because it is not created by the bootstrapper", this.RegistryKeyName);

                        // Thrown inside the try, so callers receive it wrapped in a second
                        // ArpAccessException by the catch below.
                        throw new ArpAccessException("Will not delete ARP registry key \"" + this.RegistryKeyName + "\", because it is not created by the bootstrapper");
                    }

                    // Released and nulled before the delete, so the finally block does not close
                    // it again.
                    productKey.Close();
                    productKey = null;

                    Logger.Instance.LogTraceMessage("Delete registry SubKeyTree Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}.", this.RegistryKeyName);
                    uninstallKey.DeleteSubKeyTree(RegistryKeyName);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Can't delete ARP registry key \"{0}\", reason: \"{1}\".", this.RegistryKeyName, ex.Message);
                throw new ArpAccessException("Can't delete ARP registry key \"" + this.RegistryKeyName + "\".", ex);
            }
            finally
            {
                // Covers exits where the product key was opened but not yet closed, such as the
                // marker refusal.
                if (productKey != null) productKey.Close();
            }
        }

        /// <summary>
        /// Updates one String value locally and, when the marked key exists in the registry, in
        /// place there as well. Other values on the key are left untouched.
        /// </summary>
        public void ChangeStringValue(string valueName, string valueData)
        {
            Logger.Instance.LogTraceMessage("Change ARP value \"" + valueName + "\" to \"" + valueData + "\".");

            if (string.IsNullOrEmpty(valueName))
            {
                Logger.Instance.LogFatalMessage("Parameter valueName must not be null.");
                throw new ArgumentNullException("valueName", "Parameter valueName must not be null.");
            }
            // An empty string is rejected as well, and reported as ArgumentNullException just like
            // null.
            if (string.IsNullOrEmpty(valueData))
            {
                Logger.Instance.LogFatalMessage("Parameter valueData must not be null.");
                throw new ArgumentNullException("valueData", "Parameter valueData must not be null.");
            }

            // Update the local values dictionary
            this.Values[valueName] = new RegistryData(RegistryValueKind.String, valueData);

            // Update the registry, if the ARP key already exists
            if (this.RegKeyExists)
            {
                // Runs only when RegKeyExists found the marker as a string value. For unmarked or
                // missing keys the change stays local until WriteArpEntryToRegistry. The local
                // change made above is kept even if this registry write fails.
                try
                {
                    using (RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                    using (RegistryKey productKey = uninstallKey.OpenSubKey(this.RegistryKeyName, true))
                    {
                        // The key can disappear between the RegKeyExists check and this open; that
                        // case becomes ArpAccessException.
                        if (productKey != null)
                        {
                            productKey.SetValue(valueName, valueData, RegistryValueKind.String);
                        }
                        else
                        {
                            Logger.Instance.LogFatalMessage("Can't change string value in the registry: registry key \"" + this.RegistryKeyName + "\" does not exist.");
                            throw new ArpAccessException("Can't change string value in the registry: registry key \"" + this.RegistryKeyName + "\" does not exist.");
                        }
                    }
                }
                catch (ArpAccessException)
                {
                    // Rethrown as is, so the general handler below does not wrap it a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogFatalMessage("Error setting registry value \"" + valueName + "\" to \"" + valueData + "\". Rerason: \"" + ex.Message + "\"");
                    Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));

                    throw new ArpAccessException("Error setting registry value \"" + valueName + "\" to \"" + valueData + "\".", ex);
                }
            }
        }

        /// <summary>
        /// Asks Windows Installer for the installed version of the product whose code is
        /// RegistryKeyName; version values stored in Values are not consulted. Returns null when
        /// Values is empty, when no version string is found, or when the string cannot be parsed.
        /// </summary>
        public virtual MsiVersion GetVersionInfo()
        {
            Logger.Instance.LogTraceMessage("Get version info for product \"{0}\".", this.RegistryKeyName);

            if (this.Values == null || this.Values.Count == 0)
            {
                Logger.Instance.LogErrorMessage("No keyValuePairs found. Object not initialized?");
                return null;
            }
            string productCode = this.RegistryKeyName;

            Logger.Instance.LogTraceMessage("MsiArpEntry: Checking version info of installed msi-productcode: \"" + productCode + "\".");
            // Called before the try block, so an exception from this query propagates to the
            // caller instead of becoming null.
            string msiInstalledVersion = Msi.GetInstalledProductVersion(productCode);

            try
            {
                if (!string.IsNullOrEmpty(msiInstalledVersion))
                {
                    Logger.Instance.LogTraceMessage("MsiArpEntry:  Verionstring is: <" + msiInstalledVersion + ">");
                    // This first instance only feeds the trace log; the returned one is parsed
                    // again from the same string.
                    MsiVersion msiInstalledMsiV = new MsiVersion(msiInstalledVersion);
                    Logger.Instance.LogTraceMessage("MsiArpEntry: Found INSTALLPROPERTY_VERSIONSTRING from MSI <" + productCode + ">: " + msiInstalledMsiV.ToString());

                    MsiVersion msiversionReturn = new MsiVersion(msiInstalledVersion);
                    return msiversionReturn;
                }

                Logger.Instance.LogWarningMessage("MsiArpEntry: Could not find installed INSTALLPROPERTY_VERSIONSTRING.");
                return null;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("MsiArpEntry: Msi porperty INSTALLPROPERTY_VERSIONSTRING could be retrieved or is valid. No version info available.");
                Logger.Instance.LogErrorMessage("Reason: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Moves a name from keyValuePairs into Values as a String and removes it, so each name is
        /// taken at most once, by whichever Read call comes first.
        /// </summary>
        private void ReadStringProperty(IDictionary<string, string> keyValuePairs, string name)
        {
            if (!keyValuePairs.ContainsKey(name))
            {
                return;
            }

            // Read value as string type
            Values.Add(name, new RegistryData(RegistryValueKind.String, keyValuePairs[name]));

            keyValuePairs.Remove(name);
        }

        /// <summary>
        /// Same as ReadStringProperty, but stores the kind ExpandString.
        /// </summary>
        private void ReadExpandStringProperty(IDictionary<string, string> keyValuePairs, string name)
        {
            if (!keyValuePairs.ContainsKey(name))
            {
                return;
            }

            // Read value as expandable string type
            Values.Add(name, new RegistryData(RegistryValueKind.ExpandString, keyValuePairs[name]));

            keyValuePairs.Remove(name);
        }

        /// <summary>
        /// Lower-cases the data, then maps yes/true to "1" and no/false to "0"; for example "TRUE"
        /// becomes "1". Anything else, such as "42" or "on", is passed on unchanged. The data stays
        /// a string, and only the stored kind says DWord.
        /// </summary>
        private void ReadDWordProperty(IDictionary<string, string> keyValuePairs, string name)
        {
            if (!keyValuePairs.ContainsKey(name))
            {
                return;
            }

            string regValue = keyValuePairs[name].ToLower();
            if ("no" == regValue || "false" == regValue)
            {
                regValue = "0";
            }
            else if ("yes" == regValue || "true" == regValue)
            {
                regValue = "1";
            }

            try
            {
                // Add and Remove share the try. If building the entry throws FormatException, the
                // name stays in keyValuePairs, and the constructor's leftover loop later stores it
                // as a String. Other exception types propagate.
                Values.Add(name, new RegistryData(RegistryValueKind.DWord, regValue));
                keyValuePairs.Remove(name);
            }
            catch (FormatException)
            {
                Logger.Instance.LogErrorMessage("Parse error adding a dword value to the ArpEntry object. Name: \"" + name + "\", data: \"" + regValue + "\".");
            }
        }
    }
}
