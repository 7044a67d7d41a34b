/*
 * Exposes a package's identity, UI texts, flags and relations to both parents and children, all
 * through getters only, with the lists given as read-only collections.
 */
using System;
using System.Collections.ObjectModel;

namespace torneTec.SetupGen.PackageDB.Interfaces
{
    /// <summary>
    /// Read-only view of a package.
    /// </summary>
    public interface IPackageReadonly
    {
        string Name { get; }

        string UIName { get; }

        string UIDescription { get; }

        Guid GUID { get; }

        ReadOnlyCollection<string> LicenseInformation { get; }

        /// <summary>
        /// These flags are nullable, so each one can be true, false or have no value.
        /// </summary>
        bool? Visible { get; }

        bool? Shared { get; }

        bool? Permanent { get; }

        bool? NeedsBootstrapper { get; }

        ReadOnlyCollection<PackageRelationReadonly> RelatedChilds { get; }

        ReadOnlyCollection<PackageRelationReadonly> RelatedParents { get; }

        ReadOnlyCollection<SetupRelationReadonly> RelatedSetups { get; }

        PackageTreeReadonly OwningPackageTree { get; }
    }
}
