/*
 * Converts a package tree to and from a form that XmlSerializer can write and read under a
 * PackageDB root element. The constructor copies the tree name, version attributes, one relation
 * per top level package and a flat list of every package. ToPackageTree rebuilds a tree in two
 * passes: it first creates all top level packages, then walks child relations recursively, looking
 * up each package's data by name in the flat list. ValidatePackageDBFile checks a file against an
 * XSD embedded in the assembly, and Sort puts the lists in name order.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class represents a package structure which can appear in different ways.
	/// </summary>
	[Serializable]
	[XmlRoot("PackageDB")]
	[ComVisible(false)]
	public class PackageTreeXml {
		#region Private Fields

		string name;
		/// <summary>
		/// Holds relations, not packages; each relation's DestinationPackage is a name that
		/// ToPackageTree looks up in packagesList.
		/// </summary>
		List<PackageRelationXml> topLevelPackages = new List<PackageRelationXml>();
		/// <summary>
		/// Flat list of package data; child and setup relations refer to these entries by name
		/// rather than nesting them.
		/// </summary>
		List<PackageXml> packagesList = new List<PackageXml>();

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Default Constructor for Serialization.
		/// </summary>
		public PackageTreeXml() { }
		
		/// <summary>
		/// Fills the properties with the passed PackageTree
		/// </summary>
		/// <param name="packageTree">The package tree.</param>
		public PackageTreeXml(PackageTree packageTree) {
			// A null or empty tree name leaves the field null, and XmlSerializer writes no
			// attribute for a null string.
			if(!String.IsNullOrEmpty(packageTree.Name))
				Name = packageTree.Name;

			AddinAssemblyVersion = packageTree.AddinAssemblyVersion;
			AddinFileVersion = packageTree.AddinFileVersion;
			MemberRevision = packageTree.MemberRevision;

			// The flags for a top level package come from its first parent relation, so each top
			// level package needs at least one entry in RelatedParents.
			foreach(Package topLevelPackage in packageTree.TopLevelPackages)
				TopLevelPackages.Add(new PackageRelationXml(topLevelPackage,
					topLevelPackage.RelatedParents[0].IsRequired,
					topLevelPackage.RelatedParents[0].IsOptional,
					topLevelPackage.RelatedParents[0].UseDependencyExpression));

			foreach(Package pkg in packageTree.Packages)
				PackagesList.Add(new PackageXml(pkg));
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the package tree.
		/// </summary>
		[XmlAttribute]
		public virtual string Name {
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the add-in assembly version.
		/// </summary>
		[XmlAttribute]
		public string AddinAssemblyVersion { get; set; }

		/// <summary>
		/// Gets or sets the add-in file version.
		/// </summary>
		[XmlAttribute]
		public string AddinFileVersion { get; set; }

		/// <summary>
		/// Gets or sets the member revision.
		/// </summary>
		[XmlAttribute]
		public string MemberRevision { get; set; }

		/// <summary>
		/// Gets or sets a collection of top level packages.
		/// </summary>
		[XmlArray("TopLevelPackages")]
		[XmlArrayItem("PackageRelation")]
		public List<PackageRelationXml> TopLevelPackages {
			get { return topLevelPackages; }
			set { topLevelPackages = value; }
		}

		/// <summary>
		/// Gets or sets the list of packages.
		/// </summary>
		[XmlArray("PackagesList")]
		[XmlArrayItem("Package")]
		public List<PackageXml> PackagesList {
			get { return packagesList; }
			set { packagesList = value; }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Creates a package tree xml out of the given package tree.
		/// </summary>
		/// <param name="packageTree">Package tree object.</param>
		public static PackageTreeXml FromPackageTree(PackageTree packageTree) {
			return new PackageTreeXml(packageTree);
		}

		/// <summary>
		/// Expects every top level relation to name an entry in PackagesList, since that entry
		/// supplies the package's UI data, GUID and flags.
		/// </summary>
		public static PackageTree ToPackageTree(PackageTreeXml sourcePackageTreeXml) {
			PackageTree resultPackageTree = new PackageTree(sourcePackageTreeXml.Name);
			resultPackageTree.AddinAssemblyVersion = sourcePackageTreeXml.AddinAssemblyVersion;
			resultPackageTree.AddinFileVersion = sourcePackageTreeXml.AddinFileVersion;
			resultPackageTree.MemberRevision = sourcePackageTreeXml.MemberRevision;
			// first add top level packages
			foreach(PackageRelationXml topLevelPackageXml in sourcePackageTreeXml.TopLevelPackages) {
				// try to find position in packagesList
				PackageXml pkgXml = sourcePackageTreeXml.GetPackageByName(
					topLevelPackageXml.DestinationPackage);
				if(Guid.Empty == pkgXml.GUID) pkgXml.GUID = Guid.Empty;
				// All top level packages are created before any recursion, so a child that is also
				// a top level package is found in the tree later and gets only a relation.
				resultPackageTree.NewTopLevelPackage(
					topLevelPackageXml.DestinationPackage,
					topLevelPackageXml.IsRequired,
					topLevelPackageXml.IsOptional,
					topLevelPackageXml.UseDependencyExpression,
					pkgXml.UIName,
					pkgXml.UIDescription,
					pkgXml.ExpansionID,
					pkgXml.GUID,
					pkgXml.LicenseInformation,
					pkgXml.Visible,
					pkgXml.Shared,
					pkgXml.Permanent,
					pkgXml.NeedsBootstrapper);
			}

			// recursively add packages and setups
			foreach(PackageRelationXml topLevelPackageXml in sourcePackageTreeXml.TopLevelPackages) {
				// Each top level package starts its own recursive walk, so its subtree is built
				// below the package created in the first pass.
				AddChildsRecursivelyToPackageTree(
					sourcePackageTreeXml,
					topLevelPackageXml.DestinationPackage,
					resultPackageTree);
			}

			return resultPackageTree;
		}

		/// <summary>
		/// Throws FileNotFoundException for a missing file; returns false when the embedded schema
		/// resource is absent or fails to load.
		/// </summary>
		public static bool ValidatePackageDBFile(FileInfo packageDBFile) {
			bool isValid = true;
			if(!packageDBFile.Exists)
				throw new FileNotFoundException("File does not exist: " + packageDBFile.FullName);

			Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
				"torneTec.SetupGen.PackageDB.PackageDB.xsd");
			if(schemaStream == null)
				return false;

			XmlTextReader xsdReader = new XmlTextReader(schemaStream);
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			try {
				xmlReaderSettings.Schemas.Add(null, xsdReader);
				xmlReaderSettings.ValidationType = ValidationType.Schema;
			} catch(XmlException ex) {
				Console.WriteLine(ex.Message);
				return false;
			}

			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities referenced by the
			// file.
			xmlDocument.XmlResolver = null;
			// Malformed XML throws here, outside the try blocks, so the caller gets the exception
			// instead of false.
			xmlDocument.Load(packageDBFile.FullName);

			try {
				XmlReader xmlValidatingReader =
					XmlReader.Create(new StringReader(xmlDocument.InnerXml), xmlReaderSettings);
				// Reading to the end drives validation; with no ValidationEventHandler set, a
				// schema error throws, which the catch turns into false.
				while(xmlValidatingReader.Read()) { }
			}
			catch (Exception) {
				isValid = false;
			}

			return isValid;
		}

		/// <summary>
		/// Ordering by name makes trees with the same content serialize in the same order; OrderBy
		/// is stable, so entries with equal names keep their relative order.
		/// </summary>
		public void Sort() {
			TopLevelPackages = TopLevelPackages
				.OrderBy(x => x.DestinationPackage)
				.ToList();
                
			foreach(PackageXml package in PackagesList) {
				package.RelatedChilds = package.RelatedChilds
					.OrderBy(x => x.DestinationPackage)
					.ToList();
			}

			PackagesList = PackagesList.OrderBy(x => x.Name).ToList();
		}

		#endregion Public Methods

		#region Private Methods

		private static void AddChildsRecursivelyToPackageTree(PackageTreeXml sourcePackageTreeXml,
															  string parentName,
															  PackageTree destinationPackageTree) {
			PackageXml parentPackageXml = sourcePackageTreeXml.GetPackageByName(parentName);
			if(sourcePackageTreeXml == null)
				throw new ArgumentException("[PackageTreeXml.AddChildsRecursivelyToPackageTree]:" +
					"Empty source package tree xml object given.");
			Package parentPackage = destinationPackageTree.GetPackageByName(parentName);
			if(destinationPackageTree == null)
				throw new ArgumentException("[PackageTreeXml.AddChildsRecursivelyToPackageTree]: Cannot add " +
					"elements to nullable destination package tree.");
              
			// For A with children B and C, where B also has child C: B is created under A and the
			// recursion into B creates C; back in A, C is found in the tree, so only a new
			// relation from A to C is added. Relations whose destination is not in PackagesList
			// are skipped and not followed.
			foreach(PackageRelationXml relatedChild in parentPackageXml.RelatedChilds) {
				// set fields
				string destinationPackageName = relatedChild.DestinationPackage;
				PackageXml childPackageXml = sourcePackageTreeXml.GetPackageByName(destinationPackageName);
				Package childPackage = destinationPackageTree.GetPackageByName(destinationPackageName);
				if(childPackageXml != null) {
					// the child package must be added recently
					if(childPackage == null) {
						childPackage = parentPackage
							.NewChildPackage(destinationPackageName,
								relatedChild.IsRequired,
								relatedChild.IsOptional,
								relatedChild.IsForbidden,
								childPackageXml.UIName,
								childPackageXml.UIDescription,
								childPackageXml.ExpansionID,
								childPackageXml.GUID,
								childPackageXml.LicenseInformation,
								childPackageXml.Visible,
								childPackageXml.Shared,
								childPackageXml.Permanent,
								childPackageXml.NeedsBootstrapper,
								relatedChild.UseDependencyExpression);

						if(Guid.Empty == childPackageXml.GUID) childPackageXml.GUID = Guid.Empty;
						// A newly created child gets the setup relations listed in its own XML
						// entry.
						foreach(SetupRelationXml setupRelationXml in childPackageXml.RelatedSetups)
							childPackage.NewSetupRelation(setupRelationXml.DestinationPackage);

					} else // just add the relation to an already existing and added child package
						parentPackage.NewChildRelation(
							childPackage,
							relatedChild.IsRequired,
							relatedChild.IsOptional,
							relatedChild.IsForbidden,
							relatedChild.UseDependencyExpression);
				}

				// recursive call for each relatedChild that has an entry in PackagesList
				if(childPackageXml != null)
				AddChildsRecursivelyToPackageTree(sourcePackageTreeXml,
					destinationPackageName,
					destinationPackageTree);
			}

			// set setup relations
			foreach(SetupRelationXml setup in
				parentPackageXml.RelatedSetups.Where(setup => !String.IsNullOrEmpty(setup.DestinationPackage)))
				parentPackage.NewSetupRelation(setup.DestinationPackage);
		}

		/// <summary>
		/// Returns the first package whose name matches exactly and case-sensitively, or null when
		/// none does.
		/// </summary>
		private PackageXml GetPackageByName(string packageName) {
			return PackagesList.FirstOrDefault(x => x.Name.Equals(packageName));
		}

		#endregion Private Methods
	}
}
