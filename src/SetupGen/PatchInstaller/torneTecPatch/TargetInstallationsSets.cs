using System.Collections.Generic;
using torneTec.SetupGen.Helpers.Arp;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch
{
    /// <summary>
    /// Target installation, this class describes one targeted installation by ARP-Entry, Path and PatchDescription
    /// </summary>
    internal class TargetInstallation
    {
        #region Class-Variables

        /// <summary>
        /// Object for getting information of Microsoft-ARP-Entries.
        /// </summary>
        private ArpMainEntry targetArpEntry;

        /// <summary>
        /// Patch description.
        /// </summary>
        private PatchDescriptionPatch targetPatchDescription;

        /// <summary>
        /// Possible message text with the names of the patched products in the CheckInBox.
        /// </summary>
        private System.Text.StringBuilder targetProductsMessage = new System.Text.StringBuilder();

        /// <summary>
        /// Flag if target installation should be calculated on next run.
        /// </summary>
        private bool selectedToUpdate = true;

        /// <summary>
        /// Flag if target installation is blocked.
        /// </summary>
        private bool isBlockedInstallation;

        #endregion

        #region Internal-Properties

        /// <summary>
        /// Flag if target installation should be calculated on next run.
        /// </summary>
        internal bool SelectedToUpdate
        {
            get { return selectedToUpdate; }
            set
            {
                selectedToUpdate = value;
            }
        }

        /// <summary>
        /// Flag if target installation is blocked.
        /// </summary>
        internal bool IsBlockedInstallation
        {
            get { return isBlockedInstallation; }
            set
            {
                isBlockedInstallation = value;
            }
        }

        /// <summary>
        /// Microsoft-ARP-Entry of selected top-level product.
        /// </summary>
        internal ArpMainEntry TargetArpEntry
        {
            get { return targetArpEntry; }
            set
            {
                targetArpEntry = value;
            }
        }

        /// <summary>
        /// PatchDescription of current patch.
        /// </summary>
        internal PatchDescriptionPatch TargetPatchDescription
        {
            get { return targetPatchDescription; }
            set
            {
                targetPatchDescription = value;
            }
        }

        /// <summary>
        /// Possible message text with the names of the patched products in the CheckInBox.
        /// </summary>
        internal System.Text.StringBuilder TargetProductsMessage
        {
            get { return targetProductsMessage; }
            set
            {
                targetProductsMessage = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// This class holds different target installations sets and functions to get active and inactive ones.
    /// </summary>
    internal static class TargetInstallationsSets
    {
        #region Class-Variables

        /// <summary>
        /// Private count of selected sets.
        /// </summary>
        private static int selectedCount = 0;

        #endregion

        #region Internal-Properties

        /// <summary>
        /// List of allowed targeted installation.
        /// </summary>
        internal static IList<TargetInstallation> AllowedTargetInstallationSets { get; set; } = new List<TargetInstallation>();

        /// <summary>
        /// List of inactive targeted installation.
        /// </summary>
        internal static IList<TargetInstallation> InActiveSetsList { get; set; } = new List<TargetInstallation>();

        /// <summary>
        /// Get selected count from current installation list.
        /// </summary>
        internal static int SelectedCount
        {
            get
            {
                // Recounted on every read, so the result always matches the current list; the
                // field only holds the last count.
                selectedCount = 0;
                foreach (var set in AllowedTargetInstallationSets)
                {
                    // Blocked installations are still counted if they are selected; only
                    // SelectedToUpdate decides.
                    if (set.SelectedToUpdate) selectedCount++;
                }
                return selectedCount;
            }
        }

        #endregion
    }
}
