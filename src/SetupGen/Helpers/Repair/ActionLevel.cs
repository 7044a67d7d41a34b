using System.Linq;

namespace torneTec.SetupGen.Helpers.Repair {
    /// <summary>
    /// Indicates the level on which a MSI action originates from (when batch-installing)
    /// </summary>
    public enum ActionLevel {
        /// <summary>
        /// Repaired is 0 and Installed is 1. These values may be stored or compared as numbers, so
        /// they should not be renumbered.
        /// </summary>
        UnKnown = -1,
        Repaired = 0,
        Installed = 1
    }
}
