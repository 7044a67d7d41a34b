using System;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.PatchInstaller.Utils
{
    /// <summary>
    /// A product extension (like a patch set or a hotfix).
    /// Data is taken from the ARP.
    /// </summary>
    public class ArpProdExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArpProdExtension"/> class.
        /// </summary>
        /// <param name="arpPatchEntry">
        /// The current patch.
        /// </param>
        public ArpProdExtension(ArpPatchEntry arpPatchEntry)
        {
            // Only the version is copied from the patch entry; HotFixLevel is never set here, so
            // it stays 0 unless a caller assigns it. Version is not null-checked, so a patch
            // without a version makes each version getter throw.
            Version = arpPatchEntry.Version;
        }

        #region "Public Properties"

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public MsiVersion Version { get; set; }

        /// <summary>
        /// Gets the major version.
        /// </summary>
        public int MajorVersion { get { return Version.MajorVersion; } }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        public int MinorVersion { get { return Version.MinorVersion; } }

        /// <summary>
        /// Gets the maintenance version.
        /// </summary>
        public int MaintenanceVersion { get { return Version.BuildNumber; } }

        /// <summary>
        /// Gets the build version.
        /// </summary>
        public int BuildVersion { get { return Version.RevisionNumber; } }

        /// <summary>
        /// Gets or sets the hot fix level.
        /// </summary>
        public int HotFixLevel { get; set; }

        #endregion
    }
}
