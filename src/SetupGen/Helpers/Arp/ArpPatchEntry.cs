using torneTec.SetupGen.Helpers.Arp.Exceptions;
using torneTec.SetupGen.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace torneTec.SetupGen.Helpers.Arp
{
  /// <summary>
  /// An ARP entry for an installed MSI patch.
  /// </summary>
  /// <remarks>
  /// The torneTec MSI patches are installed with their own ARP entry, named after the main ARP entry followed by the patch version.
  /// This class contains the relevant registry values for later uninstall purposes and for resolving the current setup/tools version setting.
  /// </remarks>
  public class ArpPatchEntry : ArpEntry
  {
    /// <summary>
    /// Filled by both public constructors; the first takes the pairs as given, the second parses
    /// them from the "torneTecCreated" registry value.
    /// </summary>
    private List<MsiProductCodePatchGuidPair> patchedMsiProductCodesList = new List<MsiProductCodePatchGuidPair>();

    /// <summary>
    /// Create an ARP entry, this time with values, Surprise!
    /// </summary>
    public ArpPatchEntry
      (string arpMainKeyName,
      string patchVersion,
      IDictionary<string, string> values,
      IEnumerable<MsiProductCodePatchGuidPair> patchCodes) : base(arpMainKeyName + patchVersion, values)
    {
      // Set to null first so the property already has a defined value if a check below throws
      // before it is set.
      MainKeyName = null;
      if (string.IsNullOrEmpty(patchVersion))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchVersionNotEmpty);
        throw new ArgumentNullException(nameof(patchVersion), Resources.Error_ParameterPatchVersionNotEmpty);
      }
      // base constructed it with just patchVersion key name for registry and searching, normalize the version string.
      MsiVersion msiVersionHelper = new MsiVersion(patchVersion);
      // MsiVersion may print the supplied text differently, for example with a different number of
      // parts. The stored value and the key name must then follow the printed form.
      if (msiVersionHelper.ToString() != patchVersion)
      {
        Logger.Instance.LogWarningMessage("Normalizing supplied version string \"{0}\" to \"{1}\".", patchVersion, msiVersionHelper.ToString());
        patchVersion = msiVersionHelper.ToString();
        // Only this constructor renames the key after normalizing. The key name is upper-cased
        // here but not in the base call.
        RegistryKeyName = arpMainKeyName.ToUpper() + patchVersion.ToUpper();
      }

      if (patchCodes == null)
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchCodesNotEmpty);
        throw new ArgumentNullException(nameof(patchCodes), Resources.Error_ParameterPatchCodesNotEmpty);
      }

      // values.Count will throw if values is null; nothing above checks it.
      Logger.Instance.LogTraceMessage("Creating patch ARP entry object. ARP registry key: \"{0}\", patch version: \"{1}\", {2} values.", arpMainKeyName, patchVersion, values.Count);
      MainKeyName = arpMainKeyName;
      // Add throws if the supplied values already contain "PatchVersion", so callers must leave
      // that name out.
      Values.Add("PatchVersion", new RegistryData(RegistryValueKind.String, patchVersion));
      PatchedMsiProductCodesList.Clear();
      // The pairs are copied into the owned list, so later changes to the caller's sequence do not
      // affect this entry.
      PatchedMsiProductCodesList.AddRange(patchCodes);
    }

    /// <summary>
    /// Create an ArpEntry for an installed patch.
    /// </summary>
    /// <param name="arpMainKeyName">Registry name of the main ARP entry.</param>
    /// <param name="patchVersion">The patch version.</param>
    public ArpPatchEntry(string arpMainKeyName, string patchVersion) : base(arpMainKeyName + patchVersion)
    {
      MainKeyName = null;
      if (string.IsNullOrEmpty(patchVersion))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchVersionNotEmpty);
        throw new ArgumentNullException(nameof(patchVersion), Resources.Error_ParameterPatchVersionNotEmpty);
      }
      // base constructed it with just patchVersion key name for registry and searching, normalize the version string.
      MsiVersion msiVersionHelper = new MsiVersion(patchVersion);
      // Unlike the other constructor, RegistryKeyName is not rebuilt here, so the key keeps the
      // version text as found. GetAllPatches depends on this to reopen the same subkey.
      if (!msiVersionHelper.ToString().Equals(patchVersion))
      {
        Logger.Instance.LogWarningMessage("Normalizing supplied version string \"{0}\" to \"{1}\".", patchVersion, msiVersionHelper.ToString());
        patchVersion = msiVersionHelper.ToString();
      }


      MainKeyName = arpMainKeyName;
      // The indexer is used instead of Add because the base may already have loaded "PatchVersion"
      // from the registry.
      Values["PatchVersion"] = new RegistryData(RegistryValueKind.String, patchVersion);
      try
      {
        // The pairs exist only in "torneTecCreated", so an entry without it cannot be uninstalled
        // per product and is rejected.
        if (string.IsNullOrEmpty(TornetecCreated))
        {
          Logger.Instance.LogFatalMessage("The registry value \"{0}\" with the MSI patch codes of the installed MSI patch files is missing.", "torneTecCreated");
          throw new ArpAccessException(string.Format("The registry value \"{0}\" with the MSI patch codes of the installed MSI patch files is missing.", "torneTecCreated"));
        }
        IList<MsiProductCodePatchGuidPair> list = MsiProductCodePatchGuidPair.GetListFromString(TornetecCreated);
        PatchedMsiProductCodesList.Clear();
        PatchedMsiProductCodesList.AddRange(list);
      }
      catch (ArpAccessException)
      {
        // Rethrown as it is so the specific "missing value" message is not wrapped by the general
        // handler below.
        throw;
      }
      catch (Exception e)
      {
        Logger.Instance.LogErrorMessage($"Can't read the MSI product codes - patch guid pairs from the ARP key {RegistryKeyName}, exception: \"{e.Message}\".");
        throw new ArpAccessException($"Can't read the MSI product codes - patch guid pairs from the ARP key {RegistryKeyName}.", e);
      }
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    protected ArpPatchEntry() : base()
    {
      MainKeyName = null;
    }

    /// <summary>
    /// The name of the main ARP entry.
    /// </summary>
    public string MainKeyName { get; }


    /// <summary>
    /// The registry data names with the MSI patch codes of the installed MSI patch files.
    /// </summary>
    public List<MsiProductCodePatchGuidPair> PatchedMsiProductCodesList
    {
      get
      {
        return patchedMsiProductCodesList;
      }
      private set
      {
        patchedMsiProductCodesList = value;
      }
    }

    public override MsiVersion Version
    {
      get
      {
        return GetVersionInfo();
      }
    }

    /// <summary>
    /// Get all installed patches for the base ARP entry.
    /// </summary>
    /// <param name="mainProductArpEntry">The base ARP information to search for patches.</param>
    /// <returns>A list of all found ARP patch entries or null, if nothing was found.</returns>
    public static List<ArpPatchEntry> GetAllPatches(IArpMainEntry mainProductArpEntry)
    {
      if (mainProductArpEntry == null)
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterMainProductArpEntryNotNull);
        throw new ArgumentNullException(nameof(mainProductArpEntry), Resources.Error_ParameterMainProductArpEntryNotNull);

      }
      Logger.Instance.LogTraceMessage("Collecting all patches for product \"{0}\".", mainProductArpEntry.RegistryKeyName);

      List<ArpPatchEntry> found = new List<ArpPatchEntry>();
      try
      {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
          "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false))
        {
          if (key != null)
          {
            // hklm/.../uninstall has the subkeys for each product.
            foreach (string productKeyName in key.GetSubKeyNames())
            {
              try
              {

                // A prefix match: for main key "ABC", the key "ABC1.2.0" gives patch version
                // "1.2.0". The main key itself is excluded. Any other product whose key merely
                // starts with the same text is also tried, and the catch below logs and skips it.
                if (productKeyName.StartsWith(mainProductArpEntry.RegistryKeyName, StringComparison.OrdinalIgnoreCase) && !productKeyName.Equals(mainProductArpEntry.RegistryKeyName, StringComparison.OrdinalIgnoreCase))
                {
                  string patchVersion = productKeyName.Substring(mainProductArpEntry.RegistryKeyName.Length);
                  ArpPatchEntry patch = new ArpPatchEntry(mainProductArpEntry.RegistryKeyName, patchVersion);
                  // Both values must be present before the key counts as one of this tool's
                  // patches. Its version is only read for logging and is not compared.
                  if ((patch.TornetecCreated != null) && (patch.Values.ContainsKey("PatchVersion")))
                  {
                    // identify our patches by "torneTecCreated" and the existence of a value called "PatchVersion" but don't check for a matching version.
                    string versionTxt = patch.Version.ToString();
                    Logger.Instance.LogTraceMessage("Found patch \"{0}\" with version \"{1}\".", patch.RegistryKeyName, versionTxt);
                    found.Add(patch);
                  }
                }
              }
              catch (Exception ex)
              {
                // One unreadable subkey is logged and skipped so the remaining patches are still
                // collected.
                Logger.Instance.LogErrorMessage($"Error accessing registry key \"{key.Name}\\{productKeyName}\". Exception: \"{ex.Message}\".");
                Logger.Instance.LogErrorMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        Logger.Instance.LogErrorMessage($"Error collecting the installed patches for the product \"{mainProductArpEntry.RegistryKeyName}\". Exception: \"{e.Message}\".");
        throw new ArpAccessException($"Error collecting the installed patches for the product \"{mainProductArpEntry.RegistryKeyName}\".", e);
      }

      // Callers get null, not an empty list, when no patch is found and must check for it.
      if (found.Count == 0)
      {
        Logger.Instance.LogTraceMessage("Found no patches.");
        return null;
      }
      else
      {
        Logger.Instance.LogTraceMessage("Found \"{0}\" patches.", found.Count);
        return found;
      }
    }

    /// <summary>
    /// Writes this patch's uninstall entry and returns the key name reported by the base write. The
    /// installer file must exist, because its full path becomes the first part of UninstallString.
    /// </summary>
    public string WriteArpEntryToRegistry(string patchInstallerPath)
    {
      FileInfo patchInstaller = null;

      if (patchInstallerPath == null)
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchInstallerPathNotEmpty);
        throw new ArgumentNullException(nameof(patchInstallerPath), Resources.Error_ParameterPatchInstallerPathNotEmpty);
      }
      if (string.Empty == patchInstallerPath)
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchInstallerPathNotEmpty);
        throw new ArgumentException(Resources.Error_ParameterPatchInstallerPathNotEmpty, nameof(patchInstallerPath));
      }
      try
      {
        // FileInfo throws on malformed paths, which are reported here as an argument error.
        patchInstaller = new FileInfo(patchInstallerPath);
      }
      catch (Exception e)
      {
        Logger.Instance.LogFatalMessage($"Can't get FileInfo object for file \"{patchInstaller}\", exception: \"{e.Message}\".");
        throw new ArgumentException($"Can't get FileInfo object for file \"{patchInstaller}\".", nameof(patchInstaller), e);
      }
      if (!patchInstaller.Exists)
      {
        Logger.Instance.LogFatalMessage($"The patchInstaller \"{patchInstaller}\" must be an existing file.");
        throw new ArgumentException($"The torneTec Setup \"{patchInstaller}\" must be an existing file.", nameof(patchInstaller));
      }

      Logger.Instance.LogTraceMessage("Writing update ARP registry key \"{0}\". Used torneTec Setup: \"{1}\"", RegistryKeyName, patchInstaller.FullName);

      string writtenKey = null;

      try
      {
        DateTime now = DateTime.Now;
        // The value is a timestamp followed by the pairs with no separator, for example
        // "2020-01-02 03:04 ({P1},{G1})({P2},{G2})". GetListFromString recovers the pairs by
        // regex, so the prefix is skipped.
        StringBuilder torneTecCreated = new StringBuilder(now.ToString("yyyy-MM-dd HH:mm "));
        // The registry value "torneTecCreated" contains a list of the patched MSI product codes with the matching  
        // MSP patch GUIDs.
        foreach (MsiProductCodePatchGuidPair pair in PatchedMsiProductCodesList)
        {
          torneTecCreated.Append(pair);
        }
        Logger.Instance.LogTraceMessage("New value: \"{0}\" = \"{1}\".", "torneTecCreated", torneTecCreated);
        Values["torneTecCreated"] = new RegistryData(RegistryValueKind.String, torneTecCreated.ToString());

        // The installer path is quoted, so a path containing spaces stays one program name for
        // whatever parses this command line.
        string uninstallCommand = string.Format("\"{0}\" --uninstall \"{1}\" --version \"{2}\"", patchInstaller.FullName, MainKeyName, Version.ToString());
        Logger.Instance.LogTraceMessage("Write new UninstallString value: \"UninstallString\": \"{0}\".", uninstallCommand);
        Values["UninstallString"] = new RegistryData(RegistryValueKind.String, uninstallCommand);
        // Rewritten from Version so the stored value matches the version used in the uninstall
        // command.
        Values["PatchVersion"] = new RegistryData(RegistryValueKind.String, Version.ToString());
        writtenKey = WriteArpEntryToRegistry();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogFatalMessage($"Error creating the registry values for ARP entry \"{RegistryKeyName}\", exception: \"{ex.Message}\".");
        Logger.Instance.LogFatalMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");
        throw new ArpAccessException($"Error creating the registry values for ARP entry \"{RegistryKeyName}\".", ex);
      }
      return writtenKey;
    }


    /// <summary>
    /// Try to get the version info from the "PatchVersion" registry entry for the current patch ARP entry of the patch GUI.
    /// Or try to get the version info from the associated msi directly for the case the reg key has been deleted.
    /// Return the version info.
    /// </summary>
    /// <returns>The version info, or null if none is available.</returns>
	  public override MsiVersion GetVersionInfo()
    {
     
      Logger.Instance.LogTraceMessage("ArpPatchEntry: Get version info for patch \"{0}\".", RegistryKeyName);
      // Returns null, not an exception, when no values are loaded.
      if ((Values == null) || (!Values.Any()))
      {
        Logger.Instance.LogErrorMessage("ArpPatchEntry: No values found. Object not initialized?");
        return null;
      }
      MsiVersion version;
      try
      {
        // A non-empty string "PatchVersion" takes priority over the product-based lookup.
        if (Values.TryGetValue("PatchVersion", out RegistryData value) && value.kind == RegistryValueKind.String
          && value.data != null && ((string)value.data).Length != 0)
        {
          string versionTxt = (string)value.data;
          Logger.Instance.LogTraceMessage("ArpPatchEntry: Using version info from registry value \"{0}\": \"{1}\".", "PatchVersion", versionTxt);
          MsiVersion helper = new MsiVersion(versionTxt);
          version = helper;
        }
        else
        {
          // Fallback if no patch version value is set:
          // get the product code of the first MsiProductCodePatchGuidPair
          // and look for the associated Windows ARP entry with the version.
          Logger.Instance.LogTraceMessage("ArpPatchEntry: Using (MSI Productcode) version info from registry value \"{0}\".", PatchedMsiProductCodesList[0].ProductCode);
          // Only the first patched product is consulted. An empty list throws, and the catch below
          // turns that into a null version.
          ArpEntry pEntry = new ArpEntry(PatchedMsiProductCodesList[0].ProductCode);
          version = pEntry.Version;
        }
      }
      catch (Exception e)
      {
        Logger.Instance.LogErrorMessage("ArpPatchEntry: Neither value \"{0}\" nor msi porperty INSTALLPROPERTY_VERSIONSTRING could be retrieved or is valid. No version info available.", "PatchVersion");
        Logger.Instance.LogErrorMessage($"Reason: {e.Message}");
        version = null;
      }
      return version;
    }
  }
}
