using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Tornetec.SetupGen.PackageDB.TopologicalSort
{
    /// <summary>
    /// Compares two package items
    /// </summary>
    /// <seealso cref="EqualityComparer{PackageItem}" />
    [ComVisible(false)]
    public class PackageItemEqualityComparer : EqualityComparer<PackageItem>
    {
        /// <summary>
        /// When overridden in a derived class, determines whether two objects of type <typeparamref name="T" /> are equal.
        /// </summary>
        /// <param name="x">The first object of type <typeparamref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <typeparamref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public override bool Equals(PackageItem x, PackageItem y)
        {
            // Items are equal by PackageName alone, compared ordinally and case-sensitively;
            // successors are ignored.
            return (x == null && y == null) || (x != null && y != null && x.PackageName == y.PackageName);
        }

        /// <summary>
        /// When overridden in a derived class, serves as a hash function for the specified <see cref="T:System.Object" /> for hashing algorithms and data structures, such as a hash table.
        /// </summary>
        /// <param name="obj">The object for which to get a hash code.</param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj" /> is a reference type and <paramref name="obj" /> is null.</exception>
        public override int GetHashCode(PackageItem obj)
        {
            // Hashes the name only, to agree with Equals; a non-null item must have a non-null
            // PackageName.
            return (obj == null) ? 0 : obj.PackageName.GetHashCode();
        }
    }
}
