/*
 * Exposes a PackageRelation through read-only properties for the read-only package tree. The flags
 * and the dependency expression are read from the wrapped relation on each access. The destination
 * is resolved once, at construction, to the tree's shared PackageReadonly for that package.
 */
using System.Runtime.InteropServices;
using torneTec.SetupGen.PackageDB.Interfaces;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// Represents a package relation with read-only access.
    /// </summary>
    [ComVisible(false)]
    public class PackageRelationReadonly: IPackageRelationReadonly
    {
        private readonly PackageReadonly destinationPackageReadonly;
        PackageRelation wrappedPackageRelation;

        protected PackageRelationReadonly()
        {}

        /// <summary>
        /// Resolving the destination goes through NewPackageReadonly. It reuses the tree's entry
        /// for that name, or the base package when the name is empty. Otherwise it creates,
        /// registers and fills a new one, so building one relation may wrap the destination's whole
        /// chain of relations.
        /// </summary>
        public PackageRelationReadonly(PackageRelation packageRelation, PackageTreeReadonly owningPackageTree)
        {
            wrappedPackageRelation = packageRelation;
            destinationPackageReadonly = PackageReadonly.NewPackageReadonly(packageRelation.DestinationPackage,
                                                                            owningPackageTree);
        }

        public PackageReadonly DestinationPackage
        {
            get { return DestinationPackageReadonly; }
        }

        public bool IsRequired
        {
            get { return WrappedPackageRelation.IsRequired; }
        }

        public bool IsForbidden
        {
            get { return WrappedPackageRelation.IsForbidden; }
        }

        public bool IsOptional
        {
            get { return WrappedPackageRelation.IsOptional; }
        }

        public string UseDependencyExpression
        {
            get { return WrappedPackageRelation.UseDependencyExpression; }
        }

        internal PackageReadonly DestinationPackageReadonly
        {
            get { return destinationPackageReadonly; }
        }

        internal PackageRelation WrappedPackageRelation
        {
            get { return wrappedPackageRelation; }
        }
    }
}
