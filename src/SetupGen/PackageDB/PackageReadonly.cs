using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using torneTec.SetupGen.PackageDB.Interfaces;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// Represents a package with read-only access
    /// </summary>
    [ComVisible(false)]
    public class PackageReadonly: IPackageReadonly
    {
        /// <summary>
        /// Maximum length of UIName.
        /// </summary>
        public const int UINameMaxLength = 64;

        /// <summary>
        /// Maximum length of UIDescription.
        /// </summary>
        public const int UIDescriptionMaxLength = 255;

        private readonly Package wrappedPackage;
        private readonly PackageTreeReadonly owningPackageTree;

        private readonly List<PackageRelationReadonly> relatedChildren = new List<PackageRelationReadonly>();

        private readonly List<PackageRelationReadonly> relatedParents = new List<PackageRelationReadonly>();

        private readonly List<SetupRelationReadonly> relatedSetups = new List<SetupRelationReadonly>();

        /// <summary>
        /// The private constructor keeps read-only packages from being created outside the factory
        /// below.
        /// </summary>
        private PackageReadonly()
        {}

        internal PackageReadonly(Package package, PackageTreeReadonly owningPackageTreeParam)
        {
            wrappedPackage = package;
            owningPackageTree = owningPackageTreeParam;
        }

        internal static PackageReadonly NewPackageReadonly(Package package, PackageTreeReadonly owningPackageTreeParam)
        {
            PackageReadonly packageReadonly;

            // The package with an empty name is mapped to the tree's base package instead of
            // getting its own wrapper.
            if (String.Empty == package.Name)
            {
                packageReadonly = owningPackageTreeParam.BasePackage;
            }
            else
            {
                // Existing wrappers are reused by name, so each package gets at most one wrapper
                // per read-only tree.
                packageReadonly = owningPackageTreeParam.GetPackageByName(package.Name);

                if (null == packageReadonly)
                {


                    packageReadonly = new PackageReadonly(package, owningPackageTreeParam);
                    // The wrapper is registered before its relations are wrapped. Wrapping a
                    // relation calls back into this factory for the destination, and the
                    // registration lets a package reached again through a parent/child cycle
                    // return the existing wrapper instead of recursing without end.
                    owningPackageTreeParam.PackagesDict.Add(package.Name, packageReadonly);

                    // Relations are captured once here; relations added to the package later do
                    // not show in this wrapper. Flags and names are still read live through the
                    // wrapped objects.
                    foreach (PackageRelation relation in package.RelatedChilds)
                    {
                        packageReadonly.relatedChildren.Add(new PackageRelationReadonly(relation,
                                                                                        owningPackageTreeParam));
                    }

                    foreach (PackageRelation relation in package.RelatedParents)
                    {
                        packageReadonly.relatedParents.Add(new PackageRelationReadonly(relation,
                                                                                       owningPackageTreeParam));
                    }

                    foreach (SetupRelation relation in package.RelatedSetups)
                    {
                        packageReadonly.relatedSetups.Add(new SetupRelationReadonly(relation));
                    }
                }

            }
            return packageReadonly;
        }


        #region create new properties

        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        public string Name
        {
            get { return WrappedPackage.Name; }
        }

        /// <summary>
        /// Gets the name of the Package that will be used in the UI. (Maximum length: <see cref="UINameMaxLength"/>)
        /// </summary>
        /// <value>The name of the package that will be used in the UI.</value>
        public string UIName
        {
            get { return WrappedPackage.UIName; }
        }

        /// <summary>
        /// Gets the package description UI.
        /// </summary>
        /// <value>The package description UI.</value>
        public string UIDescription
        {
            get { return WrappedPackage.UIDescription; }
        }


        /// <summary>
        /// Gets the globally unique identifier of this package.
        /// </summary>
        /// <value>The globally unique identifier of this package.</value>
        public Guid GUID
        {
            get { return WrappedPackage.GUID; }
        }


        /// <summary>
        /// Gets the license information for this package.
        /// </summary>
        /// <value>The license information for this package.</value>
        public ReadOnlyCollection<string> LicenseInformation
        {
            // A new read-only view over the package's live license list is returned on each call.
            get { return WrappedPackage.LicenseInformation.AsReadOnly(); }
        }

        public bool? Visible
        {
            get { return WrappedPackage.Visible; }
        }

        public bool? Shared
        {
            get { return WrappedPackage.Shared; }
        }

        public bool? Permanent
        {
            get { return WrappedPackage.Permanent; }
        }

        public bool? NeedsBootstrapper
        {
            get { return WrappedPackage.NeedsBootstrapper; }
        }

        /// <summary>
        /// Gets the <see cref="PackageRelation">PackageRelations</see> that represents child relations of the package.
        /// </summary>
        /// <value>The <see cref="PackageRelation">PackageRelations</see> that represents child relations of the package.</value>
        public ReadOnlyCollection<PackageRelationReadonly> RelatedChilds
        {
            get { return relatedChildren.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the <see cref="PackageRelation">PackageRelations</see> that represents relations to the package.
        /// </summary>
        /// <value>The <see cref="PackageRelation">PackageRelations</see> that represents relations to the package.</value>
        public ReadOnlyCollection<PackageRelationReadonly> RelatedParents
        {
            get { return relatedParents.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the <see cref="SetupRelation">SetupRelations</see> that represents setup relations of this package.
        /// </summary>
        /// <value>The <see cref="SetupRelation">SetupRelations</see> that represents setup relations of this package.</value>
        public ReadOnlyCollection<SetupRelationReadonly> RelatedSetups
        {
            get { return relatedSetups.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the owning package tree.
        /// </summary>
        /// <value>The owning package tree.</value>
        public virtual PackageTreeReadonly OwningPackageTree
        {
            get { return owningPackageTree; }
        }

        #endregion

        #region HelperProperties

        internal List<SetupRelationReadonly> WritableRelatedSetups
        {
            get { return relatedSetups; }
        }

        internal List<PackageRelationReadonly> WritableRelatedParents
        {
            get { return relatedParents; }
        }

        protected virtual Package WrappedPackage
        {
            get { return wrappedPackage; }
        }

        #endregion
    }
}
