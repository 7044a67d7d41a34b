using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using torneTec.SetupGen.PackageDB.Interfaces;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class represents a package structure which can appear in different ways.
	/// </summary>
	[ComVisible(false)]
	public class PackageTreeReadonly : IPackageTreeReadonly {
		#region Private Fields

		private readonly List<PackageReadonly> topLevelPackages = new List<PackageReadonly>();
		private readonly ReadOnlyCollection<PackageReadonly> packagesList;
		private readonly Dictionary<string, PackageReadonly> packagesDict = new Dictionary<string, PackageReadonly>();
		private readonly PackageReadonly basePackage;
		private readonly PackageTree wrappedPackageTree;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Creates a readonly package tree from the passed package tree.
		/// </summary>
		public PackageTreeReadonly(PackageTree packageTree) {
			// Only top level packages are wrapped here; NewPackageReadonly wraps each one's
			// relations before the package is added to topLevelPackages.
			wrappedPackageTree = packageTree;
			basePackage = new PackageReadonly(packageTree.BasePackage, this);
			foreach(Package topLevelPackage in packageTree.TopLevelPackages) {
				PackageReadonly topLevelPackageReadonly =
					PackageReadonly.NewPackageReadonly(topLevelPackage, this);
				topLevelPackages.Add(topLevelPackageReadonly);
			}
			// This is a snapshot of PackagesDict taken once, after all top level packages are
			// wrapped. Entries added to the dictionary later do not show up in Packages.
			packagesList = new List<PackageReadonly>(PackagesDict.Values).AsReadOnly();
		}

		/// <summary>
		/// Empty constructor for derived classes.
		/// </summary>
		protected PackageTreeReadonly() {}

		#endregion Constructors

		#region Public Properties

		public string Name {
			get { return WrappedPackageTree.Name; }
		}

		/// <summary>
		/// Gets a collection of top level packages.
		/// </summary>
		public ReadOnlyCollection<PackageReadonly> TopLevelPackages {
			// Each call returns a new read-only view over the same live list, so callers can read
			// but not add or remove top level packages.
			get { return topLevelPackages.AsReadOnly(); }
		}

		/// <summary>
		/// Gets a collection of all non-abstract packages.
		/// </summary>
		public ReadOnlyCollection<PackageReadonly> Packages {
			get { return packagesList; }
		}

		#endregion Public Properties

		#region Internal Properties

		internal Dictionary<string, PackageReadonly> PackagesDict {
			get { return packagesDict; }
		}

		protected internal virtual PackageReadonly BasePackage {
			get { return basePackage; }
		}

		/// <summary>
		/// Gets the wrapped package tree.
		/// </summary>
		private PackageTree WrappedPackageTree {
			get { return wrappedPackageTree; }
		}

		#endregion Internal Properties

		#region Indexers

		/// <summary>
		/// Indexer for accessing packages by name.
		/// </summary>
		public PackageReadonly this[string packageName] {
			get { return GetPackageByName(packageName); }
		}

		#endregion Indexers

		#region Public Methods

		/// <summary>
		/// Get a package by its name.
		/// </summary>
		/// <param name="packageName">Name of searched package.</param>
		public PackageReadonly GetPackageByName(string packageName) {
			PackageReadonly result;
			// An unknown name gives null rather than an exception. The dictionary uses the default
			// comparer, so matching is exact and case-sensitive, and a null name throws.
			if(PackagesDict.TryGetValue(packageName, out result))
				return result;
			else
				return null;
		}

		#endregion Public Methods
	}
}
