/*
 * Exposes the registry-based details of an installed product: the key name and whether the key
 * exists, the install location, the uninstall command, the display name and the MSI version.
 */
using System;

namespace torneTec.SetupGen.Helpers.Arp {
    public interface IArpEntry {
        string InstallLocation { get; }
        string RegistryKeyName { get; }
        bool RegKeyExists { get; }
        string UninstallString { get; }
        MsiVersion Version { get; }
        string DisplayName { get; }
    }
}
