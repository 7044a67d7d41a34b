/*
 * Exposes a named package tree for reading only: its top-level packages, all its packages, and
 * lookup of one package by name through an indexer or a method.
 */
using System.Collections.ObjectModel;

namespace torneTec.SetupGen.PackageDB.Interfaces
{
    /// <summary>
    /// Read-only view of a package tree.
    /// </summary>
    public interface IPackageTreeReadonly
    {
        string Name { get; }

        ReadOnlyCollection<PackageReadonly> TopLevelPackages { get; }

        ReadOnlyCollection<PackageReadonly> Packages { get; }

        PackageReadonly this[string packageName] { get; }

        PackageReadonly GetPackageByName(string packageName);
    }
}
