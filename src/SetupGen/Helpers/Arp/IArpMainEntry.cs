using System;
using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers.Arp {
    /// <summary>
    /// The main entry that holds reference counts shared across releases. The list properties
    /// reflect the in-memory state, while the methods read and write the registry directly.
    /// </summary>
    public interface IArpMainEntry : IArpEntry {
        /// <summary>
        /// Gets or sets the referenced release list.
        /// </summary>
        /// <value>The referenced release list.</value>
        List<String> ReferencedReleaseList { get; set; }

        /// <summary>
        /// Gets or sets the feature reference counts.
        /// </summary>
        /// <value>The feature reference counts.</value>
        Dictionary<String, Int32> FeatureRefCounts { get; set; }

        /// <summary>
        /// Gets the installed MSI product codes.
        /// </summary>
        /// <value>The installed MSI product codes.</value>
        List<String> InstalledMsiProductCodes { get; }

        /// <summary>
        /// Gets the referenced relases from registry.
        /// </summary>
        List<String> GetReferencedRelasesFromRegistry();

        /// <summary>
        /// Gets all feature ref counts from registry.
        /// </summary>
        Dictionary<String, Int32> GetAllFeatureRefCountsFromRegistry();

        /// <summary>
        /// Decrements the feature ref count registry.
        /// </summary>
        /// <param name="featurePath">The feature path.</param>
        void DecrementFeatureRefCountRegistry(String featurePath);

        /// <summary>
        /// Increments the feature ref count registry.
        /// </summary>
        /// <param name="featurePath">The feature path.</param>
        void IncrementFeatureRefCountRegistry(String featurePath);

        /// <summary>
        /// Clears the referenced release from registry.
        /// </summary>
        /// <param name="releaseName">Name of the release.</param>
        void ClearReferencedReleaseFromRegistry(String releaseName);

        /// <summary>
        /// Sets the referenced release to registry.
        /// </summary>
        /// <param name="releaseName">Name of the release.</param>
        void SetReferencedReleaseToRegistry(String releaseName);
    }
}
