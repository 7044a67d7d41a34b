namespace torneTec.SetupGen.PackageDB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.DirectedGraph;
    using torneTec.Common.Foundation.BasicDataStructures.Forest;
    using torneTec.Common.Foundation.FundamentalTypes;
    using torneTec.Common.Foundation.GraphAlgorithms;
    using torneTec.SetupGen.PackageDB.Exceptions;
    using Tornetec.SetupGen.PackageDB.TopologicalSort;


    /**
     * @brief A tree structure that wraps the Package class and provides means to store Package trees in XML format.
     * @see Package
    */
    [Serializable, XmlRoot, System.Runtime.InteropServices.ComVisible(false)]
    public class PackageTree : IXmlSerializable
    {
        #region Class variables

        /// <summary>Top level package list</summary>
        readonly List<Package> topLevelPackages = new List<Package>();

        /// <summary>The dictionary of packages for a faster check by package name.</summary>
        readonly Dictionary<string, Package> packagesDict = new Dictionary<string, Package>();

        #region base package

        /// <summary>
        /// The base package that is the common parent of all top level packages.
        /// </summary>
        readonly Package basePackage = new Package();

        readonly Dictionary<string, PackageItem> packageHashList = new Dictionary<string, PackageItem>();
        #endregion

        /// <summary>The name of this PackageTree. Imporatnt when using more than one PackageTree to avoid setupCd.log file overwrites.</summary>
        string name = String.Empty;

        #endregion

        #region ctors

        /// <summary>
        /// Initializes a new instance of the PackageTree class.
        /// </summary>
        /// <param name="treeName">The name of the tree.</param>
        public PackageTree(String treeName)
        {
            this.name = treeName;
        }

        /// <summary> Initializes a new instance of the PackageTree class.</summary>
        /// <param name="source">the PackageTree object that shall be duplicated.</param>
        /// <exception cref="ArgumentNullException">source must not be null.</exception>
        public PackageTree(PackageTree source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source", "source must not be null.");
            }

            // Package DB and tree must be adequate after the next statement.
            OverwriteWith(source);
        }

        /// <summary>Initializes a new instance of the PackageTree class.</summary>
        /// <param name="source">the PackageTree object that shall be duplicated.</param>
        /// <param name="newName">the new name of the tree.</param>
        /// <exception cref="ArgumentNullException">source must not be null.</exception>
        public PackageTree(PackageTree source, string newName)
            : this(source)
        {
            this.name = newName;
        }

        /// <summary>
        /// Initializes a new instance of the PackageTree class.
        /// </summary>
        protected PackageTree()
        {
        }

        #endregion

        #region public members

        #region Properties
        /// <summary>
        /// Gets the name of the package tree.
        /// </summary>
        /// <value>A string containing the name.</value>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("name", "Name must not be null.");
                }

                // A null or empty name is refused here, although the constructors accept any
                // value.
                if (String.Empty == value)
                {
                    throw new ArgumentException("Name must not be an empty string.", "name");
                }

                this.name = value;
            }
        }

        /// <summary>
        /// Gets the top level packages collection.
        /// </summary>
        /// <value>A collection object containing the top level packages.</value>
        public ReadOnlyCollection<Package> TopLevelPackages
        {
            get { return this.topLevelPackages.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the package collection.
        /// </summary>
        /// <value>A collection object containing all packages.</value>
        public ReadOnlyCollection<Package> Packages
        {
            get
            {
                // Returns a snapshot; packages added later do not appear in it.
                List<Package> packageList = new List<Package>(this.packagesDict.Values);

                return packageList.AsReadOnly();
            }
        }

        #region setup fields
        /// <summary>
        /// Gets or sets the add-in's assembly version.
        /// </summary>
        public string AddinAssemblyVersion { get; set; }

        /// <summary>
        /// Gets or sets the add-in's file version.
        /// </summary>
        public string AddinFileVersion { get; set; }

        /// <summary>
        /// Gets or sets the add-in's member revision.
        /// </summary>
        public string MemberRevision { get; set; }
        #endregion

        internal List<Package> WritableTopLevelPackages
        {
            get { return this.topLevelPackages; }
        }

        /// <summary>Provides a way to access the base package</summary>
        /// <value>The base package.</value>
        internal protected Package BasePackage
        {
            get { return this.basePackage; }
        }

        private Dictionary<string, Package> PackagesDict
        {
            get { return this.packagesDict; }
        }

        /// <summary>
        /// Gets the package by its GUID.
        /// </summary>
        /// <param name="packageGuid">The package GUID.</param>
        /// <returns>The package or null.</returns>
        public Package this[Guid packageGuid]
        {
            get { return GetPackageByGuid(packageGuid); }
        }

        /// <summary>
        /// Gets the package by its name.
        /// </summary>
        /// <param name="packageName">The package name.</param>
        /// <returns>The package or null.</returns>
        public Package this[string packageName]
        {
            get { return GetPackageByName(packageName); }
        }

        #endregion

        /// <summary>
        /// Gets the tree as package forest.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <returns>A forest consisting of tree packages.</returns>
        public static IForest<Package> GetAsPackageForest(PackageTree tree)
        {
            IDirectedGraph<Package, PackageRelation> graph = GetAsDirectedGraph(tree);
            // The forest's roots are the top-level packages and each node's children are its
            // relation destinations, so a package with several parents appears under each of them.
            return new FunctorBasedForest<Package>(() => graph.NoPredecessorSet)
            {
                ChildNodesFunctor = node =>
                {
                    IEnumerable<PackageRelation> edges = graph.GetOutgoingEdges(node);
                    return GetDestinations(graph, edges);
                }
            };
        }

        /// <summary>
        /// Gets the tree as directed graph.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <returns>A directed graph of packages representing the tree.</returns>
        public static IDirectedGraph<Package, PackageRelation> GetAsDirectedGraph(PackageTree tree)
        {
            return new DirectedGraph(tree);
        }
        /// <summary>
        /// Expands the package tree: Replaces placeholders in any components inside the tree.
        /// </summary>
        /// <param name="pT">The package tree to be expanded.</param>
        /// <returns>The expanded package tree.</returns>
        public static PackageTree ExpandPackageTree(PackageTree pT)
        {
            PackageTree result = new PackageTree();
            IDirectedGraph<Package, PackageRelation> g = GetAsDirectedGraph(pT);
            ExpandGraph<Package, PackageRelation> e = new ExpandGraph<Package, PackageRelation>(GetCreateExpandedNode(result, pT), GetInheritedValue, GetCreateEdgeFunctor(result, pT));
            e.Apply(g, g.NoPredecessorSet, null);
            return result;
        }


        /// <summary>
        /// Expands a package tree and returns any conflicts.
        /// </summary>
        /// <param name="pT">The package tree.</param>
        /// <returns>A set containg any upsert messages.</returns>
        public static IReadSet<Pair<Package, Package>> TestExpandPackageTree(PackageTree pT)
        {
            // This tree is never filled or returned.
            PackageTree result = new PackageTree();
            IDirectedGraph<Package, PackageRelation> g = GetAsDirectedGraph(pT);
            Set<Pair<Package, Package>> set = new Set<Pair<Package, Package>>();
            ExpandGraph<Package, PackageRelation> e = new ExpandGraph<Package, PackageRelation>(GetCreateExpandedTestNode(set), 
                GetInheritedValue, 
                GetCreateTestEdgeFunctor());
            e.Apply(g, g.NoPredecessorSet, null);
            return set;
        }

        /// <summary>
        /// Serializes a given package tree into a xml file.
        /// </summary>
        /// <param name="packageTree">The package tree to be stored.</param>
        /// <param name="destinationFileName">The xml destination file.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="packageTree"/> is NULL.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="destinationFileName"/> is NULL.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="destinationFileName"/> is an empty string.</exception>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        public static void SerializePackageTree(PackageTree packageTree, string destinationFileName)
        {
            if (packageTree == null)
            {
                throw new ArgumentNullException("packageTree", "packageTree must not be null.");
            }

            if (destinationFileName == null)
            {
                throw new ArgumentNullException("destinationFileName", "destinationFileName must not be null.");
            }

            if (String.IsNullOrEmpty(destinationFileName))
            {
                throw new ArgumentException("destinationFileName must not be an empty string.", "destinationFileName");
            }

            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(destinationFileName, null))
                {
                    writer.Formatting = Formatting.Indented;
                    XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                    // The empty prefix mapping suppresses the default xsi and xsd namespace
                    // declarations on the root element.
                    xsn.Add(String.Empty, String.Empty);

                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PackageTree));
                    serializer.Serialize(writer, packageTree, xsn);
                }
            }
            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error during serialization of the package tree.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new PackageTreeException("Error during serialization of the package tree.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new PackageTreeException("Cannot access destination file.", ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new PackageTreeException("The directory of the destination file does not exist.", ex);
            }
        }

        /// <summary>
        /// Writes a given package tree into a memory byte-array.
        /// </summary>
        /// <param name="packageTree">The package tree to be serialized.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="packageTree"/> is NULL.</exception>
        /// <exception cref="PackageTreeException">Thrown on any serialization issue.</exception>
        public static byte[] SerializePackageTree(PackageTree packageTree)
        {
            if (packageTree == null)
            {
                throw new ArgumentNullException("packageTree", "packageTree must not be null.");
            }

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The memory stream is left open so that disposing the GZip stream first
                    // flushes the compressed trailer; reading the array before that disposal would
                    // give incomplete data.
                    using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PackageTree));
                        serializer.Serialize(gs, packageTree);
                    }

                    // The byte array is GZip-compressed XML, readable by the byte-array overload
                    // of DeSerializePackageTree.
                    return ms.ToArray();
                }
            }
            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error serializing tree to memory.", ex);
            }
        }

        /// <summary>Deserializes a package tree from a xml file.</summary>
        /// <param name="sourceFileName">The xml source file.</param>
        /// <returns>The package tree.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceFileName"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="sourceFileName"/> is an empty string.</exception>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        public static PackageTree DeSerializePackageTree(string sourceFileName)
        {
            if (sourceFileName == null)
            {
                throw new ArgumentNullException("sourceFileName", "sourceFileName must not be null.");
            }
            if (String.Empty == sourceFileName)
            {
                throw new ArgumentException("sourceFileName must not be an empty string.", "sourceFileName");
            }

            try
            {
                ////Load data
                using (StreamReader reader = new StreamReader(sourceFileName))
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PackageTree));
                    ////Process it
                    return (PackageTree)serializer.Deserialize(reader);
                }
            }
            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (IOException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
        }

        /// <summary>
        /// Deserializes a package tree from a byte array.
        /// </summary>
        /// <param name="sourceStorage">The byte source array.</param>
        /// <returns>The package tree.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceStorage"/> is null.</exception>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        public static PackageTree DeSerializePackageTree(byte[] sourceStorage)
        {
            if (sourceStorage == null)
            {
                throw new ArgumentNullException("sourceStorage", "sourceStorage must not be null.");
            }

            try
            {
                using (MemoryStream ms = new MemoryStream(sourceStorage, false))
                {
                    // The input must be GZip data as written by the byte-array
                    // SerializePackageTree.
                    using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PackageTree));
                        return (PackageTree)serializer.Deserialize(gs);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (IOException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
        }

        /// <summary>
        /// Loads a package tree from a given package tree archive.
        /// </summary>
        /// <param name="sourceDescription">The package tree archive. Up to now only simple xml files are possible.</param>
        /// <returns>An instance of PackageTree.</returns>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="sourceDescription"/> is NULL.</exception>
        /// <exception cref="ArgumentException"><paramref name="sourceDescription"/> is an empty string.</exception>
        public static PackageTree LoadFromArchive(string sourceDescription)
        {
            return DeSerializePackageTree(sourceDescription);
        }

        /// <summary>
        /// Saves a given package tree to a given destination. Up to now only simple xml files are possible.
        /// </summary>
        /// <param name="packageTree">The package tree.</param>
        /// <param name="destinationDescription">The destination. Up to now only simple xml files are possible.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="packageTree"/> is NULL.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="destinationDescription"/> is NULL.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="destinationDescription"/> is an empty string.</exception>
        public static void SaveToArchive(PackageTree packageTree, string destinationDescription)
        {
            SerializePackageTree(packageTree, destinationDescription);
        }

        /// <summary>
        /// Inserts a new top level package into this tree.
        /// </summary>
        /// <param name="newPackageName">The new package name.</param>
        /// <param name="required">If <b>true</b>, inserts a must relation between the new package and the base package ("all installer"); 
        /// more exactly, must be true whenever a SoftwareComponent was selected.</param>
        /// <param name="optional">If <b>true</b>, inserts an optional relation between the new package and the base package ("all installer"); 
        /// more exactly, must be true whenever a SoftwareOption was selected.</param>
        /// <param name="useRelationTerm">The dependency expression of the relation.This parameter is optional.</param>
        /// <returns>A newly created top-level package.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="newPackageName"/> is NULL.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="newPackageName"/> is an empty string.</exception>
        /// <exception cref="NameConflictException"><paramref name="newPackageName"/> is already used in this package tree.</exception>
        public Package NewTopLevelPackage(string newPackageName, bool required, bool optional, string useRelationTerm)
        {
            // The package is registered in the name lookup before promotion; a duplicate name
            // leaves the existing entry in place.
            Package result = new Package(newPackageName, this);
            this.AddPackagesRecursivelyToPackageList(result);

            result.PromoteToTopLevelPackage(required, optional, useRelationTerm);
            return result;
        }

        /// <summary>
        /// Inserts a new top level package into this tree.
        /// </summary>
        /// <param name="packageName">The new package name.</param>
        /// <param name="required">If <b>true</b>, inserts a must relation between the new package and the base package ("all installer"); 
        /// more exactly, must be true whenever a SoftwareComponent was selected.</param>
        /// <param name="optional">If <b>true</b>, inserts an optional relation between the new package and the base package ("all installer"); 
        /// more exactly, must be true whenever a SoftwareOption was selected.</param>
        /// <param name="useRelationTerm">The dependency expression of the relation.</param>
        /// <param name="userinterfaceName">The new GUI name for the package.</param>
        /// <param name="userInterfaceDescription">The new GUI description for the package.</param>
        /// <param name="expansionId">The new value for the expansion ID. May contain place holders.</param>
        /// <param name="guid">The GUID that should be linked with the package. Must not be Guid.Empty.</param>
        /// <param name="licenseInformation">The new license information.</param>
        /// <param name="isvisible">Shall the feature be visible in the product tree?</param>
        /// <param name="shared">Shall the package be flagged shared?</param>
        /// <param name="permanent">Mark package permanent</param>
        /// <param name="needsBootstrapperParam">Does this top-level package need bootstrapping?</param>
        /// <returns>The newly created top-level package.</returns>
        /// <exception cref="ArgumentException"><paramref name="packageName"/>Is EMPTY or <paramref name="userinterfaceName"/> is EMPTY or <paramref name="guid"/> is invalid.</exception>
        /// <exception cref="NameConflictException"><paramref name="packageName"/> is already used in this package tree.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="packageName"/> is NULL.</exception>
        public Package NewTopLevelPackage(string packageName, bool required, bool optional, string useRelationTerm,
            string userinterfaceName, string userInterfaceDescription, string expansionId, Guid guid,
            IEnumerable<string> licenseInformation, bool? isvisible, bool? shared, bool? permanent, bool? needsBootstrapperParam)
        {
            // The GUID check comes before the package is created, so an invalid GUID leaves the
            // tree unchanged.
            if (Guid.Empty == guid)
            {
                throw new ArgumentException(string.Format(
                    "Element {0}: Invalid guid parameter issued to NewTopLevelPackage method.",
                    packageName));
            }

            if (string.IsNullOrEmpty(userinterfaceName))
            {
                throw new ArgumentException(string.Format(
                    "Element {0}: Attribute userinterfaceName must not be empty.",
                    packageName));
            }

            // Only flags supplied with a value overwrite the defaults set by the new package.
            Package package = NewTopLevelPackage(packageName, required, optional, useRelationTerm);
            package.UIName = userinterfaceName;
            package.UIDescription = userInterfaceDescription;
            package.ExpansionID = expansionId;
            package.GUID = guid;

            // package specific 
            if (isvisible.HasValue)
            {
                package.Visible = isvisible;
            }

            if (permanent.HasValue)
            {
                package.Permanent = permanent;
            }

            if (shared.HasValue)
            {
                package.Shared = shared;
            }

            if (needsBootstrapperParam.HasValue)
            {
                package.NeedsBootstrapper = needsBootstrapperParam;
            }

            if (licenseInformation != null)
            {
                foreach (string licenseInfo in licenseInformation)
                {
                    package.LicenseInformation.Add(licenseInfo);
                }
            }

            return package;
        }

        /// <summary>
        /// Gets a package by its name or fails.
        /// </summary>
        /// <param name="packageName">The name of the package to be retrieved.</param>
        /// <param name="package">The content of this parameter if the package can be retrieved, unmodified otherwise.</param>
        /// <returns><b>TRUE</b> if the package can be retrieved, <b>FALSE</b> otherwise.</returns>
        public bool TryGetPackage(string packageName, out Package package)
        {
            // Keys in the package dictionary are stored lower-cased, so lookups here are
            // case-insensitive; a null name throws a NullReferenceException rather than an
            // argument exception.
            string key = packageName.ToLower();
            return this.PackagesDict.TryGetValue(key, out package);
        }

        /// <summary>
        /// Creates a dictionary of unique number to  package which describes the topological sort 
        /// of the package tree
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, Package> GetTopologicalSort(PackageTree tree) 
        {
            Dictionary<int, Package> topologicalSort = new Dictionary<int, Package>();

            foreach (Package topLevel in tree.TopLevelPackages)
            {
                if (topLevel != null)
                {
                    
                    // create the package item of the root of the package tree
                    PackageItem rootPackageItem = this.CreatePackageItemInDictionary(topLevel.Name);

                    // get required and optional packages of the root element in the tree
                    foreach (var packageRelation in topLevel.RelatedChilds)
                    {
                        // add the successor to all relations
                        if (packageRelation != null && 
                            packageRelation.DestinationPackage != null &&
                            !string.IsNullOrEmpty(packageRelation.DestinationPackage.Name))
                        {

                            Package successor = packageRelation.DestinationPackage;

                            // create of get the package node in the topological sorting
                            PackageItem successorItem = this.CreatePackageItemInDictionary(packageRelation.DestinationPackage.Name);
                            
                            this.TopologicalSortAddSuccessor(rootPackageItem.PackageName, successor.Name);

                            // add the successsors to the successor
                            this.AddChildrenTopologicalSorting(successorItem);
                        }
                    }


                    // if there are setup relations add it too.
                    foreach (var setupRelation in topLevel.RelatedSetups)
                    {
                        // add the successor to all relations
                        if (setupRelation != null &&
                            !string.IsNullOrEmpty(setupRelation.DestinationPackage))
                        {

                            string successorName = setupRelation.DestinationPackage;

                            // create of get the package node in the topological sorting
                            PackageItem successorItem = this.CreatePackageItemInDictionary(setupRelation.DestinationPackage);

                            this.TopologicalSortAddSuccessor(rootPackageItem.PackageName, successorName);

                            // add the successsors to the successor
                            this.AddChildrenTopologicalSorting(successorItem);
                        }
                    }
                }
            }

            // get the topological sort of the tree
            var sortedPackages = TopologicalSort2.Sort<PackageItem, string>(this.packageHashList.Select(keyValuePair => keyValuePair.Value).ToList(),
            x => x.Successors, x => x.PackageName, true);

            // get the package out of the package item
            int i = 0;
            foreach (var packageItem in sortedPackages)
            {
                if (packageItem != null)
                {
                    Package currentPackage = tree.GetPackageByName(packageItem.PackageName);
                    // Each package is listed once; an item whose name is not in the tree (a setup
                    // naming no package) is skipped, as in AddChildrenTopologicalSorting.
                    if (currentPackage != null && !topologicalSort.ContainsValue(currentPackage))
                    {
                        topologicalSort.Add(i, currentPackage);
                        i = i + 1;
                    }
                }
            }


            return topologicalSort;
        }

        /// <summary>
        /// Adds a package to the package list of the package DB.
        /// </summary>
        /// <param name="package">The package to be added.</param>
        public void AddPackageToPackageList(Package package)
        {
            string key = package.Name.ToLower();
            // A package whose name is already present, in any case, is silently ignored.
            if (!this.PackagesDict.ContainsKey(key))
            {
                this.PackagesDict.Add(key, package);
            }
        }

        /// <summary>Copies all child packages recursivly from source package to destination package</summary>
        /// <param name="sourceParent">Source package. </param>
        /// <param name="destinationParent">Destination package</param>
        /// <exception cref="ArgumentNullException"><paramref name="sourceParent"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="destinationParent"/> is null.</exception>
        /// <exception cref="ArgumentException">Is thrown if <paramref name="sourceParent"/> is part of this package tree.</exception>
        public void CopyPackagesRecursively(Package sourceParent, Package destinationParent)
        {
            this.CopyPackagesRecursively(sourceParent, destinationParent, null);
        }

        /// <summary>Copies all subsequent package relations recursivly from source package to given destination package.</summary>
        /// <param name="sourceParent">Source package. </param>
        /// <param name="destinationParent">Destination package</param>
        /// <param name="packageSelection">If not NULL, only package that are contained in this collection 
        /// AND are named destinations of relations outgoing from a copied package.</param>
        /// <exception cref="ArgumentNullException"><paramref name="sourceParent"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="destinationParent"/> is null.</exception>
        /// <exception cref="ArgumentException">Is thrown if <paramref name="sourceParent"/> is part of this package tree.</exception>
        public void CopyPackagesRecursively(Package sourceParent, Package destinationParent, ICollection<Package> packageSelection)
        {
            if (sourceParent == null)
            {
                throw new ArgumentNullException("sourceParent", "sourceParent must not be null.");
            }

            if (destinationParent == null)
            {
                throw new ArgumentNullException("destinationParent", "destinationParent must not be null.");
            }

            // Copying from this tree into itself is refused.
            if (sourceParent.OwningPackageTree == this)
            {
                throw new ArgumentException("sourcePackage", "sourcePackage must not be a member of the destination tree (== this).");
            }

            // Copying across trees merges: a child already present in the destination tree by name
            // is only linked, not copied again, and its subtree is not revisited.
            foreach (PackageRelation r in sourceParent.RelatedChilds)
            {
                Package child = r.DestinationPackage;

                // With a selection, only children in it are copied, and recursion stops at the
                // first unselected child.
                if (packageSelection == null || packageSelection.Contains(child))
                {
                    // test if destination parent already contains child. if so, 
                    // use the one of destination parent, if not, 
                    // create a new one. (This is what package merging is all about.)
                    Package correspondingPackage = destinationParent.OwningPackageTree.GetPackageByName(child.Name);

                    if (correspondingPackage == null)
                    {                   
                            correspondingPackage = destinationParent.NewChildPackage(
                            child.Name,
                            r.IsRequired,
                            r.IsOptional,
                            r.IsForbidden,
                            child.UIName,
                            child.UIDescription,
                            child.ExpansionID,
                            child.GUID,
                            child.LicenseInformation,
                            child.Visible,
                            child.Shared,
                            child.Permanent,
                            child.NeedsBootstrapper,
                            r.UseDependencyExpression);

                            // Recursion descends only into newly created packages, which also
                            // prevents endless loops on cyclic sources.
                            this.CopyPackagesRecursively(child, correspondingPackage, packageSelection);
                    }
                    // if destination packages already exist, just create a new relation.
                    else
                    {
                        destinationParent.NewChildRelation(
                            correspondingPackage,
                            r.IsRequired,
                            r.IsOptional,
                            r.IsForbidden,
                            r.UseDependencyExpression);
                    }
                }
            }

            // Copy setup references.
            foreach (SetupRelation r in sourceParent.RelatedSetups)
            {
                destinationParent.NewSetupRelation(r.DestinationPackage);
            }
        }

        /// <summary>Copies all subsequent required and optional package relations
        /// recursivly from source package to given destination package.</summary>
        /// <param name="sourceParent">Source package. </param>
        /// <param name="destinationParent">Destination package</param>
        /// <exception cref="ArgumentNullException"><paramref name="sourceParent"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="destinationParent"/> is null.</exception>
        /// <exception cref="ArgumentException">Is thrown if <paramref name="sourceParent"/> is part of this package tree.</exception>
        public void CopyPackagesRecursivelyWithOnlyOneParent(Package sourceParent, Package destinationParent)
        {
            this.CopyPackagesRecursivelyWithOnlyOneParent(sourceParent, destinationParent, null);
        }

        /// <summary>Copies all subsequent required and optional package relations recursivly from source 
        /// package to given destination package.</summary>
        /// <param name="sourceParent">Source package. </param>
        /// <param name="destinationParent">Destination package</param>
        /// <param name="packageSelection">If not NULL, only package that are contained in this collection 
        /// AND are named destinations of relations outgoing from a copied package.</param>
        /// <exception cref="ArgumentNullException"><paramref name="sourceParent"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="destinationParent"/> is null.</exception>
        /// <exception cref="ArgumentException">Is thrown if <paramref name="sourceParent"/> is part of this package tree.</exception>
        public void CopyPackagesRecursivelyWithOnlyOneParent(Package sourceParent, Package destinationParent, 
            ICollection<Package> packageSelection)
        {
            if (sourceParent == null)
            {
                throw new ArgumentNullException("sourceParent", "sourceParent must not be null.");
            }

            if (destinationParent == null)
            {
                throw new ArgumentNullException("destinationParent", "destinationParent must not be null.");
            }

            if (sourceParent.OwningPackageTree == this)
            {
                throw new ArgumentException("sourcePackage", "sourcePackage must not be a member of the destination tree (== this).");
            }

            // Iterate over all relations and skip the forbidden ones.
            foreach (PackageRelation r in sourceParent.RelatedChilds)
            {
                // Forbidden relations are skipped, so packages reachable only through them are not
                // copied.
                if (!r.IsForbidden)
                {
                    Package child = r.DestinationPackage;

                    if (packageSelection == null || packageSelection.Contains(child))
                    {
                        // Test if destination parent already contains child. 
                        // If so, use the one of destination parent, if not, create a new one.
                        Package correspondingPackage = destinationParent.OwningPackageTree.GetPackageByName(child.Name);
                        // Unlike the full copy, an already existing package gets no extra
                        // relation, so each copied package keeps only the parent that created it.
                        if (correspondingPackage == null)
                        {
                            correspondingPackage = destinationParent.NewChildPackage(
                            child.Name,
                            r.IsRequired,
                            r.IsOptional,
                            r.IsForbidden,
                            child.UIName,
                            child.UIDescription,
                            child.ExpansionID,
                            child.GUID,
                            child.LicenseInformation,
                            child.Visible,
                            child.Shared,
                            child.Permanent,
                            child.NeedsBootstrapper,
                            r.UseDependencyExpression);

                            this.CopyPackagesRecursivelyWithOnlyOneParent(child, correspondingPackage, packageSelection);
                        }
                    } // End if candidate was selected
                } // End if is not forbidden
            } // End foreach relations
        }

        /// <summary>
        /// Gets the package by name
        /// </summary>
        /// <param name="packageName">A name of a package that exists within this tree.</param>
        /// <returns>A Package object or null if the package does not exist within this tree</returns>
        public Package GetPackageByName(string packageName)
        {
            Package package;
            // Package names are matched case-insensitively because every key is lower-cased on
            // insertion; "Core" and "core" resolve to the same package.
            if (this.PackagesDict.TryGetValue(packageName.ToLower(), out package))
            {
                return package;
            }

            return null;
        }

        /// <summary>
        /// Returns the package by its GUID.
        /// </summary>
        /// <param name="searcedPackageGuid">A GUID of a package that exists within this tree.</param>
        /// <returns>A Package object or null, if the package does not exist within this tree.</returns>
        public Package GetPackageByGuid(Guid searcedPackageGuid)
        {
            // A linear scan over a fresh copy of all packages; with duplicate GUIDs the first one
            // found is returned.
            foreach (Package p in this.Packages)
            {
                if (searcedPackageGuid == p.GUID)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>Checks a package tree for loops</summary>
        /// <param name="loopDetectedFunctor">Is invoked if a loop was detected</param>
        public void CheckForCycles(VoidFunctor<Package, Package, IReadSet<Package>> loopDetectedFunctor)
        {
            // The forest follows child relations from top-level packages, so packages unreachable
            // from them are not checked.
            IForest<Package> forest = GetAsPackageForest(this);
            DepthFirstSearch<Package> dfv = new DepthFirstSearch<Package>();
            dfv.LoopDetectedFunctor = loopDetectedFunctor;
            dfv.Apply(forest);
        }

        /// <summary>
        /// Gets a relation object by given parent and child package.
        /// </summary>
        /// <param name="parent">The parent Package. May be null if a top-level package is passed as child.</param>
        /// <param name="child">The child package within a package tree.</param>
        /// <returns>The relation: Returns null in the case the relation does not exist.</returns>
        public PackageRelation GetRelation(Package parent, Package child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child", "child must not be null.");
            }

            // A null parent is allowed only for top-level packages, whose relation to the base
            // package is found through the child alone.
            if (parent == null && !this.TopLevelPackages.Contains(child))
            {
                throw new ArgumentException("If parent is null, child must be a TopLevel package.", "child");
            }

            if (parent == null)
            {
                // A top-level package's first parent relation is taken to be its link to the base
                // package, so it is returned without searching.
                return child.RelatedParents[0];
            }

            foreach (PackageRelation r in child.RelatedParents)
            {
                // The relation is looked up among the child's incoming relations by comparing
                // DestinationPackage with the parent, so matching depends on how parent relations
                // fill that property.
                if (r.DestinationPackage == parent)
                {
                    return r;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts this PackageTree into an XML format and writes it to the passed XmlWriter instance.
        /// </summary>
        /// <param name="writer">The XmlWriter instance to which the PackageTree's XML representation is written to.</param>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                PackageTreeXml packageTreeXml = PackageTreeXml.FromPackageTree(this);
                using (MemoryStream stream = new MemoryStream())
                {
                    // Serializes into memory first and copies the XML node into the caller's
                    // writer, so the element names come from PackageTreeXml.
                    XmlTextWriter textWriter = new XmlTextWriter(stream, null);
                    textWriter.Formatting = Formatting.Indented;
                    XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                    xsn.Add(String.Empty, String.Empty);

                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PackageTreeXml));
                    // Sorting before serialization makes the output order deterministic.
                    packageTreeXml.Sort();
                    serializer.Serialize(textWriter, packageTreeXml, xsn);
                    
                    // The stream must be rewound before the reader can read what was just written.
                    stream.Seek(0, SeekOrigin.Begin);

                    using (XmlReader xmlReader = XmlReader.Create(stream))
                    {
                        xmlReader.MoveToContent();
                        // MoveToContent skips the XML declaration, so only the root element is
                        // copied into the outer document.
                        writer.WriteNode(xmlReader, true);
                    }
                    textWriter.Close();
                }
            }

            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (IOException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
        }

        /// <summary>Provides behaviour required by XmlSerializer during XML ==> deserialization.</summary>
        /// <param name="reader">The XmlReader instance from which the PackageTree's XML representation is read.</param>
        /// <exception cref="PackageTreeException">Thrown on any io or xml serialization issue.</exception>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Input not positioned on a PackageTree element leaves this tree unchanged without an
            // error.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "PackageTree")
            {
                return;
            }

            // Open the required environment and delegate the rest to the XmlSerializer
            reader.ReadToFollowing("PackageDB");

            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PackageTreeXml));

            try
            {
                PackageTreeXml packageTreeXml = (PackageTreeXml)serializer.Deserialize(reader);
                // Consumes the closing PackageTree element so the outer reader continues after
                // this tree.
                reader.ReadEndElement();

                PackageTree ptree = PackageTreeXml.ToPackageTree(packageTreeXml);
                // The loaded tree is copied into this instance because XmlSerializer creates this
                // object itself and expects it to be filled.
                this.OverwriteWith(ptree);
            }

            catch (ArgumentException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (IOException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new PackageTreeException("Error while reading the package tree.", ex);
            }
        }

        /// <summary>XmlSerializer uses schemas internally to translate C# object into XML representations.</summary>
        /// <returns>Always NULL. Custom schema implementation is not supported.</returns>
        public XmlSchema GetSchema()
        {
            // Serializer can skip that part and do the task the standard way.
            // Please see http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.getschema.aspx 
            // Paragraph "Notes to Implementers:" for further explanations.
            return null;
        }
        #endregion

        #region Package tree consistency

        /// <summary>
        /// Alters the package lists of the package database.
        /// Tail recursively adds the child packages to the the package lists of
        /// the package database, if not already contained.
        /// </summary>
        /// <param name="package">The top-level package whose list shall be enhanced.</param>
        protected internal void AddPackagesRecursivelyToPackageList(Package package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            // A package can belong to only one tree; registering a package owned by another tree
            // would leave its OwningPackageTree pointing elsewhere.
            if (this != package.OwningPackageTree)
            {
                throw new PackageAssociatedWithOtherPackageTreeException("The package \"" + package.Name +
                    "\" is already associated with another PackageTree \"" + package.OwningPackageTree.Name + "\".");
            }

            // The lower-cased name is the identity of a package in this tree, so a second package
            // whose name differs only in case is never added and its children are not walked.
            if (!this.PackagesDict.ContainsKey(package.Name.ToLower()))
            {
                // Adding the package before recursing into its children stops the walk on shared
                // or cyclic relations, because an already registered package is never descended
                // into again.
                this.PackagesDict.Add(package.Name.ToLower(), package);

                foreach (PackageRelation oRelation in package.RelatedChilds)
                {
                    this.AddPackagesRecursivelyToPackageList(oRelation.DestinationPackage);
                }
            }
        }
        #endregion

        #region statics
        private static IEnumerable<Package> GetDestinations(IDirectedGraph<Package, PackageRelation> directedGraph, IEnumerable<PackageRelation> edges)
        {
            return edges.Select(directedGraph.GetDestination);
        }
        
        /// <summary>
        /// Builds the node factory for expansion: each source package maps to a new package in the
        /// target tree whose name has every "$" replaced by the inherited expansion ID.
        /// </summary>
        private static Functor<IDirectedGraph<Package, PackageRelation>, Package, object, object> GetCreateExpandedNode(PackageTree newPackageTree, PackageTree oldPackageTree)
        {
            // The old tree's top-level packages are captured once, so top-level status in the
            // expanded tree follows the source package and not the expanded name.
            Set<Package> topLevelPackages = new Set<Package>
            {
                oldPackageTree.TopLevelPackages
            };
            return (graph, package, inheritedValue) =>
                {
                    string s = package.Name;
                    if (inheritedValue != null)
                    {
                        // Example: with an inherited value "x64", a package named "Runtime_$"
                        // becomes "Runtime_x64"; names without "$" stay unchanged.
                        s = package.Name.Replace("$", inheritedValue.ToString());
                    }

                    Package result;
                    // Reuses an expanded package already created under the same name, so two
                    // branches expanding to one name share a single package.
                    if (newPackageTree.TryGetPackage(s, out result))
                    {
                        return result;
                    }

                    // A package whose name did not change keeps its GUID; a renamed expansion gets
                    // a fresh GUID so that the variants stay distinct.
                    Guid newGuid = s == package.Name ? package.GUID : Guid.NewGuid();
                    result = new Package(newPackageTree, package, s, newGuid);
                    if (topLevelPackages.IsIn(package))
                    {
                        // Expanded top-level packages are always attached as required and not
                        // optional, whatever flags the source relation had.
                        result.PromoteToTopLevelPackage(true, false, null);
                    }

                    return result;
                };
        }

        /// <summary>
        /// Gets a function that generates test nodes
        /// </summary>
        /// <param name="set">The set to be updated when conflicts arise.</param>
        /// <returns>A functor.</returns>
        private static Functor<IDirectedGraph<Package, PackageRelation>, Package, object, object> GetCreateExpandedTestNode(
            IChangeSet<Pair<Package, Package>> set)
        {
            // Tracks, per expanded name, which source package first produced it so that a second
            // source producing the same name can be reported.
            var nodeDict = new ExtendedDictionary<string, TestNode>();

            return (graph, package, inheritedValue) => 
                {
                    string s = package.Name;
                    if (inheritedValue != null)
                    { 
                        s = package.Name.Replace("$", inheritedValue.ToString()); 
                    }

                    // The indexer is expected to yield null for an unseen name, which marks the
                    // first occurrence.
                    var node = nodeDict[s];
                    if (node != null)
                    {
                        // if same package in tree is reached from different parents, 
                        // we are not interested in this because this is no conflict.
                        if (node.Origin != package)
                        { 
                            set.Add(new Pair<Package, Package>(node.Origin, package));
                        }

                        return node;
                    }

                    node = new TestNode(package);
                    nodeDict[s] = node;
                    return node;
                };
        }

        /// <summary>
        /// A package with its own non-empty expansion ID overrides the value inherited from its
        /// ancestors; otherwise the inherited value passes through, which is null at the roots.
        /// </summary>
        private static object GetInheritedValue(IDirectedGraph<Package, PackageRelation> g, Package node, object inheritedValue)
        {
            string expansionId = node.ExpansionID;
            return !  String.IsNullOrEmpty(expansionId) ? expansionId : inheritedValue;
        }

        private static VoidFunctor<IDirectedGraph<Package, PackageRelation>, PackageRelation, object, object> GetCreateEdgeFunctor(
            PackageTree newPackageTree, PackageTree oldPackageTree)
        {
            // The PackageRelation constructor is called only for its effect of linking origin and
            // destination, so its result is deliberately dropped.
            return (graph, pR, origin, destination) => 
                { 
                    Package origin1 = (Package)origin;
                    Package destination1 = (Package)destination;
                    // ReSharper disable once ObjectCreationAsStatement
                    new PackageRelation(pR, origin1, destination1);
                };
        }

        /// <summary>
        /// Gets a function that generates test edges
        /// </summary>
        /// <returns>A functor.</returns>
        private static VoidFunctor<IDirectedGraph<Package, PackageRelation>, PackageRelation, object, object> GetCreateTestEdgeFunctor()
        {
            // During a test run no edges are created; only node conflicts are collected.
            return (graph, pR, origin, destination) => 
                { 
                };
        }

        #endregion

        #region class tree tool members

        /// <summary>
        /// Rebuilds this tree as a copy of the source by creating new packages, so the copy shares
        /// no Package objects with the source; the name, top-level list and lookup dictionary are
        /// reset first.
        /// </summary>
        private void OverwriteWith(PackageTree source)
        {
            // Same name.
            this.name = source.Name;
            this.AddinAssemblyVersion = source.AddinAssemblyVersion;
            this.AddinFileVersion = source.AddinFileVersion;
            this.MemberRevision = source.MemberRevision;

            // Clean this tree.
            this.topLevelPackages.Clear();
            // Only the name lookup is cleared; the base package and the topological-sort item list
            // keep whatever they held before.
            this.packagesDict.Clear();

            // Build top level packages first in order to set all properties.
            foreach (Package topLevel in source.TopLevelPackages)
            {
                // Create from scratch:
                this.NewTopLevelPackage(
                    topLevel.Name,
                    topLevel.RelatedParents[0].IsRequired,
                    topLevel.RelatedParents[0].IsOptional,
                    topLevel.RelatedParents[0].UseDependencyExpression,
                    topLevel.UIName,
                    topLevel.UIDescription,
                    topLevel.ExpansionID,
                    topLevel.GUID,
                    topLevel.LicenseInformation,
                    topLevel.Visible,
                    topLevel.Shared,
                    topLevel.Permanent,
                    topLevel.NeedsBootstrapper);
            }

            // Open the recursive adventure.
            foreach (Package sourceTopLevel in source.TopLevelPackages)
            {
                // All top-level packages were created in the previous loop, so this lookup finds
                // the copy before any child is attached to it.
                Package newParentPackage = this.GetPackageByName(sourceTopLevel.Name);

                // Ccheck all children
                foreach (PackageRelation r in sourceTopLevel.RelatedChilds)
                {
                    Package newChildPackage = this.GetPackageByName(r.DestinationPackage.Name);
                    // A child already present, for example another top-level package or one
                    // reached earlier through a different parent, only gets an extra relation, so
                    // each package exists once per tree.
                    if (newChildPackage == null)
                    {
                        newChildPackage = newParentPackage.NewChildPackage(
                            r.DestinationPackage.Name,
                            r.IsRequired,
                            r.IsOptional,
                            r.IsForbidden,
                            r.DestinationPackage.UIName,
                            r.DestinationPackage.UIDescription,
                            r.DestinationPackage.ExpansionID,
                            r.DestinationPackage.GUID,
                            r.DestinationPackage.LicenseInformation,
                            r.DestinationPackage.Visible,
                            r.DestinationPackage.Shared,
                            r.DestinationPackage.Permanent,
                            r.DestinationPackage.NeedsBootstrapper,
                            r.UseDependencyExpression);
                    }
                    else
                    {
                        newParentPackage.NewChildRelation(
                            newChildPackage,
                            r.IsRequired,
                            r.IsOptional,
                            r.IsForbidden,
                            r.UseDependencyExpression);
                    }
                }

                foreach (SetupRelation setupReference in sourceTopLevel.RelatedSetups)
                {
                    newParentPackage.NewSetupRelation(setupReference.DestinationPackage);
                }

                // Every descendant below the top level is copied by the same create-or-link rule;
                // the parent copy is looked up by name, so it must have been created before its
                // own children are visited.
                sourceTopLevel.WalkChildsRecursively(sourceParent =>
                    {
                        Package newParentPackage1 = this.GetPackageByName(sourceParent.Name);

                        foreach (PackageRelation r in sourceParent.RelatedChilds)
                        {
                            Package newChild = this.GetPackageByName(r.DestinationPackage.Name);
                            if (newChild == null)
                            { // If the package is not contained in this tree ==> copy it.
                                newChild = newParentPackage1.NewChildPackage(
                                    r.DestinationPackage.Name,
                                    r.IsRequired,
                                    r.IsOptional,
                                    r.IsForbidden,
                                    r.DestinationPackage.UIName,
                                    r.DestinationPackage.UIDescription,
                                    r.DestinationPackage.ExpansionID,
                                    r.DestinationPackage.GUID,
                                    r.DestinationPackage.LicenseInformation,
                                    r.DestinationPackage.Visible,
                                    r.DestinationPackage.Shared,
                                    r.DestinationPackage.Permanent,
                                    r.DestinationPackage.NeedsBootstrapper,
                                    r.UseDependencyExpression);
                            }
                            else
                            { // If the package already exists. Just insert a reference.
                                newParentPackage1.NewChildRelation(
                                    newChild,
                                    r.IsRequired,
                                    r.IsOptional,
                                    r.IsForbidden,
                                    r.UseDependencyExpression);
                            }
                        } // End Foreach relations of currentPackage

                        foreach (SetupRelation setupRelation in sourceParent.RelatedSetups)
                        {
                            newParentPackage1.NewSetupRelation(setupRelation.DestinationPackage);
                        }

                        // Returning false continues the walk into further children.
                        return false;
                    });
            } // End of recursively creating all packages.
        }

        /// <summary>
        /// Adds the successors for a specific package item recursively
        /// </summary>
        /// <param name="packageItem"></param>
        private void AddChildrenTopologicalSorting(PackageItem packageItem)
        {
            if (packageItem == null)
            {
                throw new ArgumentNullException("packageItem", "The packageItem parameter must not be null!");
            }

            // Uses exact, case-sensitive name comparison over a fresh copy of all packages, so
            // differently cased names are not found and the item is skipped.
            Package currentPackage = this.Packages.FirstOrDefault(x => x.Name.Equals(packageItem.PackageName));
            
            // missing  package reference.
            if(currentPackage == null)
            {
                return;
            }

            
            // has the current package any children
            if (!this.HasSuccessors(packageItem.PackageName))
            {
                return;
            }


            foreach (var packageRelation in currentPackage.RelatedChilds)
            {
                // add the successor to all relations of the current package item
                if (packageRelation != null &&
                    packageRelation.DestinationPackage != null &&
                    !string.IsNullOrEmpty(packageRelation.DestinationPackage.Name))
                {
                    
                    Package successor = packageRelation.DestinationPackage;

                    // generate package item in dictionary
                    this.CreatePackageItemInDictionary(packageRelation.DestinationPackage.Name);

                    this.TopologicalSortAddSuccessor(packageItem.PackageName, successor.Name);

                    // recrusivly iterate over the destination.
                    if (this.HasSuccessors(successor.Name))
                    {
                        foreach (var innerRelation in successor.RelatedChilds)
                        {
                            // generate package item in dictionary
                            var successorItem = this.CreatePackageItemInDictionary(innerRelation.DestinationPackage.Name);

                            this.TopologicalSortAddSuccessor(successor.Name, successorItem.PackageName);
                           
                            this.AddChildrenTopologicalSorting(successorItem);
                        }

                        // similar to relations outgoing from setup elements of current root child element
                        foreach (var innerSetup in successor.RelatedSetups)
                        {
                            var successorPackageItem = this.CreatePackageItemInDictionary(innerSetup.DestinationPackage);

                            this.TopologicalSortAddSuccessor(successor.Name, successorPackageItem.PackageName);
                                
                            this.AddChildrenTopologicalSorting(successorPackageItem);
                        }
                    }
                }
            }

            // similar to relations outgoing from setup elements of root element
            foreach (var r in currentPackage.RelatedSetups)
            {
                if (r != null && !string.IsNullOrEmpty(r.DestinationPackage))
                { 
                    // The destination of a setup relation is looked up by name; a setup naming a
                    // package not in this tree has no successors of its own, as at the top level.
                    var dest = this.GetPackageByName(r.DestinationPackage);

                    // generate TopologicalSort item in dictionary
                    this.CreatePackageItemInDictionary(r.DestinationPackage);

                    this.TopologicalSortAddSuccessor(packageItem.PackageName, r.DestinationPackage);

                    // recrusivly iterate over the destination.
                    if (dest != null && this.HasSuccessors(dest.Name))
                    {
                        // get required and optional packages of the successors
                        foreach (var innerRelation in dest.RelatedChilds)
                        {
                            var successorItem = this.CreatePackageItemInDictionary(innerRelation.DestinationPackage.Name);

                            this.TopologicalSortAddSuccessor(dest.Name, successorItem.PackageName);

                            this.AddChildrenTopologicalSorting(successorItem);
                        }

                        // similar to relations outgoing from setup elements of current root child element
                        foreach (var innerSetup in dest.RelatedSetups)
                        {
                            var successorItem = this.CreatePackageItemInDictionary(innerSetup.DestinationPackage);
                            
                            this.TopologicalSortAddSuccessor(dest.Name, successorItem.PackageName);

                            this.AddChildrenTopologicalSorting(successorItem);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Determines whether the specified package has any successors, this means related child packages or setups.
        /// </summary>
        /// <param name="packageName"></param>
        /// <returns></returns>
        private bool HasSuccessors(string packageName)
        {
            Package package = this.GetPackageByName(packageName);
            if (package == null)
            {
                // An unknown name throws, so callers must pass names that exist in this tree.
                throw new ArgumentNullException("packageName", "No package with this name exists in the tree.");
            }

            int childNumber = 0;
            int setupNumber = 0;

            if (package.RelatedChilds != null)
            {
                childNumber = package.RelatedChilds.Count;
            }

            if (package.RelatedSetups != null)
            {
                setupNumber = package.RelatedSetups.Count;
            }

            // A package counts as having successors if it has at least one child relation or setup
            // relation; null collections count as zero.
            return childNumber + setupNumber > 0;
        }

        /// <summary>
        /// Adds a successor to the package item with the given key.
        /// </summary>
        /// <param name="keyPackageName">The key.</param>
        /// <param name="successor">The successor.</param>
        private void TopologicalSortAddSuccessor(string keyPackageName, string successor)
        {
            // Successors can only be added to items created earlier through
            // CreatePackageItemInDictionary.
            if (!this.packageHashList.ContainsKey(keyPackageName))
            {
                throw new InvalidOperationException("The key element does not exist in the dictionary.");
            }

            // Duplicate successor names are ignored, so repeated relations do not add repeated
            // edges.
            if (! this.packageHashList[keyPackageName].Successors.Contains(successor))
            {
                this.packageHashList[keyPackageName].Successors.Add(successor);
            }
        }

        /// <summary>
        /// Creates the node.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <returns></returns>
        private PackageItem CreatePackageItemInDictionary(string packageName)
        {
            // create item in dictionary only if it does not exist, else just return the value
            if (!this.packageHashList.ContainsKey(packageName))
            {
                var packageNode = new PackageItem(packageName);
                this.packageHashList.Add(packageName, packageNode);
            }

            return this.packageHashList[packageName];
        }
        #endregion

        #region types
        private class TestNode
        {
            public TestNode(Package source)
            {
                this.Origin = source;
            }

            public Package Origin { get; private set; }
        }

        private class DirectedGraph : DirectedGraphBase<Package, PackageRelation>
        {
            private readonly PackageTree packageTree;
            public DirectedGraph(PackageTree tree)
            {
                this.packageTree = tree;
            }

            #region Overrides of DirectedGraphBase<Package,PackageRelation>

            public override IReadSet<Package> NodeSet
            {
                // Each call builds a new set from the current packages.
                get { return new Set<Package> { this.packageTree.PackagesDict.Values }; }
            }

            public override IReadSet<Package> NoPredecessorSet
            {
                // Top-level packages are the roots for traversal and expansion.
                get { return new Set<Package> { this.packageTree.TopLevelPackages }; }
            }

            public override Package GetDestination(PackageRelation edge)
            {
                return edge.DestinationPackage;
            }

            public override IReadSet<PackageRelation> GetIncomingEdges(Package node)
            {
                return new Set<PackageRelation> { node.RelatedParents };
            }

            /// <summary>
            /// Edges here carry no origin, so this always returns null.
            /// </summary>
            public override Package GetOrigin(PackageRelation edge)
            {
                return null;
            }

            public override IReadSet<PackageRelation> GetOutgoingEdges(Package node)
            {
                return new Set<PackageRelation> { node.RelatedChilds };
            }

            #endregion
        }
        #endregion
    }
}
