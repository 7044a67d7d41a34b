using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// Represents a package.
    /// </summary>
    [ComVisible(false)]
    public class Package
    {
        /// <summary>
        /// Delegate to avoid any direct dependency to this package database library.
        /// </summary>
        public delegate bool ReturnThisPackage(Package packageToCheck);

        /// <summary>
        /// Maximum length of UIName.
        /// </summary>
        public const int UserVisibleNameMaxLength = 64;


        /// <summary>
        /// Maximum length of UserInterfaceDescription
        /// </summary>
        public const int UserInterfaceDescriptionMaxLength = 255;
        private readonly string packageName = string.Empty;

        private readonly List<string> licenseInformation = new List<string>();

        private readonly PackageTree packageOwningPackageTree;


        private readonly List<PackageRelation> relatedChilds = new List<PackageRelation>();

        private readonly List<PackageRelation> relatedParents = new List<PackageRelation>();

        private readonly List<SetupRelation> relatedSetups = new List<SetupRelation>();

        private string packageUserInterfaceName = String.Empty;

        private string packageUserInterfaceDescription = String.Empty;

        private Guid packageGuid = Guid.NewGuid();

        private bool? visible;

        private bool? shared;

        private bool? permanent;

        private bool? needsBootStrapper;

        private string expansionId;

        protected internal Package()
        {
            visible = null;
            permanent = null;
            shared = null;
            needsBootStrapper = null;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        protected internal Package(string name, PackageTree owningPackageTree)
        {
            // The finally block assigns the fields even when a check throws, so the exception
            // still leaves the constructor and no instance escapes; the assignments only matter on
            // the success path.
            try
            {
                if (null == name)
                    throw new ArgumentNullException("name", "Package name must not be null");

                if (String.Empty == name)
                    throw new ArgumentException("Package name must not be an empty string.", "name");

                if (null == owningPackageTree)
                    throw new ArgumentNullException("owningPackageTree", "owningPackageTree must not be null");

                // Names are unique per tree; a second package with an existing name throws
                // PackageAlreadyExistsException before any field is set for use.
                if (null != owningPackageTree.GetPackageByName(name))
                    throw new PackageAlreadyExistsException("A package \"" + name + "\" already exists in PackageTree \"" +
                                                            owningPackageTree.Name + "\".");
            }

            finally
            {
                packageName = name;
                visible = null;
                shared = null;
                permanent = null;
                needsBootStrapper = null;
                packageOwningPackageTree = owningPackageTree;
            }
        }

        /// <summary>
        /// Creates a copy of <paramref name="template"/>.
        /// </summary>
        public Package(PackageTree owningPackageTree, Package template, string packagenameParam, Guid guidParam)
            : this(packagenameParam, owningPackageTree)
        {
            // The chained constructor already set the name; this repeats it. The GUID setter runs
            // before the package is added to the tree, so the new GUID is checked against every
            // existing package, including the template if it lives in the same tree.
            packageName = packagenameParam;
            GUID = guidParam;
            // UIName goes through its setter, so a template whose UIName is still empty makes this
            // constructor throw ArgumentException.
            UIName = template.UIName;
            UIDescription = template.UIDescription;
            ExpansionID = template.ExpansionID;
            // License strings are appended to this package's own list; the template's list is not
            // shared.
            LicenseInformation.AddRange(template.LicenseInformation);
            Visible = template.Visible;
            Shared = template.Shared;
            Permanent = template.Permanent;
            NeedsBootstrapper = template.NeedsBootstrapper;
            if (template.RelatedSetups != null)
            {
                // Setup relations are recreated per destination string, so the copy owns new
                // SetupRelation objects. Package relations (parents and children) are not copied.
                if (template.relatedSetups.Any())
                {
                    if (relatedSetups == null)
                    {
                        relatedSetups = new List<SetupRelation>();
                    }

                    foreach (SetupRelation setup in template.RelatedSetups)
                    {
                        relatedSetups.Add(new SetupRelation(setup.DestinationPackage));
                    }
                }
            }

            // Registration in the tree happens last, after all properties are set, so a failure in
            // any setter above leaves the tree without this package.
            owningPackageTree.AddPackageToPackageList(this);
        }

        #region create new properties

        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        public virtual string Name
        {
            get { return packageName; }
        }

        /// <summary>
        /// Gets or sets the name of the Package that will be used in the UI. (Maximum length: <see cref="UserVisibleNameMaxLength"/>)
        /// </summary>
        /// <value>The name of the package that will be used in the UI.</value>
        /// <exception cref="System.ArgumentNullException">If null.</exception>
        /// <exception cref="System.ArgumentException">If empty of when longer than <see cref="UserVisibleNameMaxLength"/>.</exception>
        public virtual string UIName
        {
            get { return packageUserInterfaceName; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value", "UIName must not be null.");

                if (String.Empty == value)
                    throw new ArgumentException("UIName must not be an empty string.", "value");

                if (UserVisibleNameMaxLength < value.Length)
                    throw new ArgumentException(
                            "UIName must not be longer than \"" + UserVisibleNameMaxLength.ToString() + "\" characters.",
                            "value");

                packageUserInterfaceName = value;
            }
        }

        /// <summary>
        /// Gets or sets the package description UI.
        /// </summary>
        /// <value>The package description UI.</value>
        public virtual string UIDescription
        {
            get { return packageUserInterfaceDescription; }
            set { packageUserInterfaceDescription = value; }
        }

        /// <summary>
        /// Gets the globally unique identifier of this package.
        /// </summary>
        /// <value>The globally unique identifier of this package.</value>
        public virtual Guid GUID
        {
            get { return packageGuid; }
            set
            {
                // Any package in the tree carrying the same GUID rejects the value, including this
                // package itself if it is already registered; assigning its current GUID again
                // throws.
                foreach (Package p in OwningPackageTree.Packages)
                {
                    if (value == p.GUID)
                    {
                        throw new ArgumentException(
                                string.Format("Duplicate GUID \"{0}\" in PackageTree \"{1}\" not allowed.", p.GUID,
                                              OwningPackageTree.Name));
                    }
                }
                packageGuid = value;
            }
        }

        /// <summary>
        /// Gets the license information for this package.
        /// </summary>
        /// <value>The license information for this package.</value>
        public virtual List<string> LicenseInformation
        {
            get { return licenseInformation; }
        }

        public virtual bool? Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool? Shared
        {
            get { return shared; }
            set { shared = value; }
        }

        public bool? Permanent
        {
            get { return permanent; }
            set { permanent = value; }
        }

        public bool? NeedsBootstrapper
        {
            get { return needsBootStrapper; }
            set { needsBootStrapper = value; }
        }

        /// <summary>
        /// Gets the <see cref="PackageRelation">PackageRelations</see> that represents child relations of the package.
        /// </summary>
        /// <value>The <see cref="PackageRelation">PackageRelations</see> that represents child relations of the package.</value>
        public virtual ReadOnlyCollection<PackageRelation> RelatedChilds
        {
            // Each call returns a new read-only wrapper over the live list, so later relation
            // changes show through it.
            get { return relatedChilds.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the <see cref="PackageRelation">PackageRelations</see> that represents relations to the package.
        /// </summary>
        /// <value>The <see cref="PackageRelation">PackageRelations</see> that represents relations to the package.</value>
        public virtual ReadOnlyCollection<PackageRelation> RelatedParents
        {
            get { return relatedParents.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the <see cref="SetupRelation">SetupRelations</see> that represents setup relations of this package.
        /// </summary>
        /// <value>The <see cref="SetupRelation">SetupRelations</see> that represents setup relations of this package.</value>
        public virtual ReadOnlyCollection<SetupRelation> RelatedSetups
        {
            get { return relatedSetups.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the owning package tree.
        /// </summary>
        /// <value>The owning package tree.</value>
        public virtual PackageTree OwningPackageTree
        {
            get { return packageOwningPackageTree; }
        }

        /// <summary>
        /// Gets the expansion id.
        /// </summary>
        /// <value>The expansion id.</value>
        public string ExpansionID
        {
            get { return expansionId; }
            set { expansionId = value; }
        }

        #endregion

        #region HelperProperties

        /// <summary>
        /// Writable lists are internal so that relation building in this assembly can keep parent
        /// and child sides in step; outside code sees only the read-only views.
        /// </summary>
        internal List<PackageRelation> WritableRelatedChilds
        {
            get { return relatedChilds; }
        }

        internal List<PackageRelation> WritableRelatedParents
        {
            get { return relatedParents; }
        }

        internal List<SetupRelation> WritableSetupRelations
        {
            get { return relatedSetups; }
        }

        #endregion

        #region Mutator functions

        /// <summary>
        /// Creates a new child package of this package.
        /// </summary>
        /// <param name="name">Name for the new child package.</param>
        /// <param name="requiredParameter">Specifies whether parameter is required.</param>
        /// <param name="optionalParameter">Specifies whether parameter is optional.</param>
        /// <param name="forbiddenParameter">Specifies whether parameter is forbidden.</param>
        /// <param name="useRelationTerm">Specifies whether child relation is used by a dependency expression.</param>
        /// <returns><see cref="Package"/> representing the new  child package.</returns>
        public Package NewChildPackage(string name, bool requiredParameter, bool optionalParameter,
            bool forbiddenParameter, string useRelationTerm)
        {
            // The constructor throws if the name is null, empty or already used in the tree; the
            // new package is not registered until the call below.
            Package newChildPackage = new Package(name, OwningPackageTree);
            // The parent-side relation is created on the new child first; RelatePackages also adds
            // the matching child relation to this package.
            newChildPackage.NewParentRelation(this, requiredParameter, optionalParameter, forbiddenParameter,
                                              useRelationTerm);

            try
            {
                // If registration fails, the relations created above stay in place on both
                // packages.
                OwningPackageTree.AddPackagesRecursivelyToPackageList(newChildPackage);
            }
            catch (Exception)
            {
                throw;
            }
            return newChildPackage;
        }

        /// <summary>
        /// Creates a new child package of this package.
        /// </summary>
        /// <param name="childpackagename">Name for the new child package.</param>
        /// <param name="requiredParameter">Specifies whether parameter is required.</param>
        /// <param name="optionalParameter">Specifies whether parameter is optional.</param>
        /// <param name="forbiddenParameter">Specifies whether parameter is forbidden.</param>
        /// <param name="userInterfaceNameParam">The name of the package that will be used in the UI.(Maximum length: <see cref="UserVisibleNameMaxLength"/>)</param>
        /// <param name="userInterfaceDescriptionParam">The description of the package that will be used in the UI.(If null then the dependsOn relation is shown.)</param>
        /// <param name="expansionIdParam">The ExpansionID.</param>
        /// <param name="childpackageguid">A globally unique identifier for identification.</param>
        /// <param name="licenseInfoParam">An array of strings containing all licenses for this product.</param>
        /// <param name="visibleParam">true if and only if the package is visible in the package list.</param>
        /// <param name="sharedParam">true if and only if the package is displayed in the setup as checked.</param>
        /// <param name="permanentParam">true if and only if is long lived product.</param>
        /// <param name="needsBootStrapParam">true if and only if this one needs a BootStrapper package in addition before installation can start.</param>
        /// <param name="useRelationTerm">Specifies whether child relation is used by a dependency expression.</param>
        /// <returns><see cref="Package"/> representing the new  child package.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="userInterfaceNameParam"/> is null.</exception>
        /// <exception cref="System.ArgumentException">If <paramref name="userInterfaceNameParam"/> is empty.</exception>
        public Package NewChildPackage(string childpackagename, bool requiredParameter, bool optionalParameter,
            bool forbiddenParameter,
            string userInterfaceNameParam, string userInterfaceDescriptionParam, string expansionIdParam,
            Guid childpackageguid, IEnumerable<string> licenseInfoParam, bool? visibleParam, bool? sharedParam,
            bool? permanentParam, bool? needsBootStrapParam, string useRelationTerm)
        {
            if (null == userInterfaceNameParam)
                throw new ArgumentNullException("userInterfaceNameParam", "uiName must not be null");

            if (String.Empty == userInterfaceNameParam)
                throw new ArgumentException("uiName must not be an empty string.", "name");

            // This checks this package's own UIDescription, not userInterfaceDescriptionParam; a
            // null description parameter passes and is stored as null on the child.
            if (UIDescription == null)
                throw new ArgumentNullException("userInterfaceDescriptionParam", "uiDescription must not be null");

            // A null expansion ID is stored as an empty string so the child never holds null here.
            if (expansionIdParam == null)
            {
                expansionIdParam = String.Empty;
            }

            Package newPackageChild = NewChildPackage(childpackagename, requiredParameter, optionalParameter,
                                                      forbiddenParameter,
                                                      useRelationTerm);

            if (userInterfaceNameParam != null)
                newPackageChild.UIName = userInterfaceNameParam;

            newPackageChild.UIDescription = userInterfaceDescriptionParam;

            newPackageChild.ExpansionID = expansionIdParam;
            newPackageChild.GUID = childpackageguid;

            if (visibleParam != null)
            {
                newPackageChild.Visible = visibleParam;
            }

            if (sharedParam != null)
            {
                newPackageChild.Shared = sharedParam;
            }

            if (permanentParam != null)
            {
                newPackageChild.Permanent = permanentParam;
            }

            if (licenseInfoParam != null)
            {
                foreach (string licenseString in licenseInfoParam)
                {
                    newPackageChild.LicenseInformation.Add(licenseString);
                }
            }

            if (needsBootStrapParam != null)
            {
                // Written to the field directly, unlike the other flags which go through their
                // properties.
                newPackageChild.needsBootStrapper = needsBootStrapParam;
            }

            return newPackageChild;
        }

        /// <summary>
        /// Creates a new relation from this package to the child package.
        /// </summary>
        /// <param name="child">Package that is the target of the relation.</param>
        /// <param name="requiredParam">Specifies whether parameter is required.</param>
        /// <param name="optionalParam">Specifies whether parameter is optional.</param>
        /// <param name="forbiddenParam">Specifies whether parameter is forbidden.</param>
        /// <param name="useRelationTerm">Specifies whether child relation is used by a dependency expression.</param>
        public void NewChildRelation(Package child, bool requiredParam, bool optionalParam, bool forbiddenParam,
            string useRelationTerm)
        {
            RelatePackages(this, child, requiredParam, optionalParam, forbiddenParam, useRelationTerm);
        }

        /// <summary>
        /// Creates a new relation from another package to this package.
        /// </summary>
        /// <param name="parent">Package that is the target of the relation.</param>
        /// <param name="requiredParam">Specifies whether parameter is required.</param>
        /// <param name="optionalParam">Specifies whether parameter is optional.</param>
        /// <param name="forbiddenParam">Specifies whether parameter is forbidden.</param>
        /// <param name="useRelationTerm">Specifies whether parent relation is used by a dependency expression.</param>
        public void NewParentRelation(Package parent, bool requiredParam, bool optionalParam, bool forbiddenParam,
            string useRelationTerm)
        {
            RelatePackages(parent, this, requiredParam, optionalParam, forbiddenParam, useRelationTerm);
        }

        /// <summary>
        /// Creates a new setup relation from this package to the destination setup.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public void NewSetupRelation(string destination)
        {
            AddSetupRelation(destination);
        }

        /// <summary>
        /// Sets the IsRequired / IsOptional properties of the desired child relation.
        /// </summary>
        /// <param name="childPackage">The referenced child package.</param>
        /// <param name="optionalParam">true when a relation is optional; false when it is mandatory.</param>
        /// <returns>true when the relation could be overwritten; false otherwise.</returns>
        public bool OverwriteChildRelation(Package childPackage, bool optionalParam)
        {
            // Only the first relation to the same package instance is considered; matching is by
            // reference, not by name.
            foreach (PackageRelation relation in RelatedChilds)
            {
                if (ReferenceEquals(relation.DestinationPackage, childPackage))
                {
                    // A change is made only for a required, non-forbidden relation whose optional
                    // flag differs; every other case returns false without changing anything.
                    if (relation.IsForbidden)
                        return false;

                    if (!relation.IsRequired)
                        return false;

                    if (relation.IsOptional == optionalParam)
                        return false;

                    relation.IsOptional = optionalParam;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Promotes the this Package to Top Level Package.
        /// </summary>
        /// <param name="requiredParam">Specifies whether parameter is required.</param>
        /// <param name="optionalParam">Specifies whether parameter is optional.</param>
        /// <param name="useRelationTerm">Specifies whether parent relation is used by a dependency expression.</param>
        /// <returns>
        /// true, if promotion has been successful; false otherwise
        /// </returns>
        /// <exception cref="RelationAlreadyExistsException">If a different relation between the packages already exists.</exception>
        /// <exception cref="NoLoopAllowedException">If creation of the relation would create a loop.</exception>
        public bool PromoteToTopLevelPackage(bool requiredParam, bool optionalParam, string useRelationTerm)
        {
            // Already top-level: nothing is added and false is returned.
            if (OwningPackageTree.TopLevelPackages.Contains(this))
            {
                return false;
            }

            // Only this package's parent list gets the base-package relation; the base package's
            // child list is not updated here.
            PackageRelation relation = AddRelationToRelatedParents(OwningPackageTree.BasePackage, requiredParam,
                                                                   optionalParam, false, useRelationTerm);

            // The base-package relation is moved to index 0. Example: at index 2 in [A, B, R],
            // inserting at 0 gives [R, A, B, R] and removing index 3 leaves [R, A, B].
            int oldPosition = WritableRelatedParents.IndexOf(relation);

            if (oldPosition != 0)
            {
                WritableRelatedParents.Insert(0, relation);
                WritableRelatedParents.RemoveAt(oldPosition + 1);
            }

            OwningPackageTree.WritableTopLevelPackages.Add(this);
            return true;
        }


        /// <summary>
        /// Creates a relation from <paramref name="parent"/> to <paramref name="child"/>.
        /// </summary>
        /// <param name="parent">Parent package.</param>
        /// <param name="child">Child package.</param>
        /// <param name="requiredParam">Specifies whether parameter is required.</param>
        /// <param name="optionalParam">Specifies whether parameter is optional.</param>
        /// <param name="forbiddenParam">Specifies whether parameter is forbidden.</param>
        /// <param name="useRelationTerm">Specifies whether parent relation is used by a dependency expression.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="parent"/> or <paramref name="child"/> is null.</exception>
        /// <exception cref="PackageAssociatedWithOtherPackageTreeException">
        /// If <see cref="PackageTree"/>s  <paramref name="parent"/> and <paramref name="child"/> don't match.
        /// </exception>
        /// <exception cref="RelationAlreadyExistsException">If a different relation between the packages already exists.</exception>
        /// <exception cref="NoLoopAllowedException">If creation of the relation would create a loop.</exception>
        protected internal static void RelatePackages(Package parent, Package child, bool requiredParam,
                                                      bool optionalParam, bool forbiddenParam, string useRelationTerm)
        {
            if (parent == null)
                throw new ArgumentNullException("parent", "Parent must not be null.");
            if (child == null)
                throw new ArgumentNullException("child", "Child must not be null.");
            // Both packages must belong to the same tree instance; the comparison is by reference.
            if (parent.OwningPackageTree != child.OwningPackageTree)
                throw new PackageAssociatedWithOtherPackageTreeException(
                        "Parent and child are not associated with the same PackageTree. parent: \"" + parent.Name +
                        "\", child: \"" + child.Name + "\".");

            // The child side is added first. If the parent side then throws, the child keeps its
            // parent relation, so the two lists can disagree.
            child.AddRelationToRelatedParents(parent, requiredParam, optionalParam, forbiddenParam, useRelationTerm);
            try
            {
                parent.AddRelationToRelatedChilds(child, requiredParam, optionalParam, forbiddenParam, useRelationTerm);
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal PackageRelation AddRelationToRelatedChilds(Package child, bool requiredParam, bool optionalParam,
                                                            bool forbiddenParam, string useRelationTerm)
        {
            PackageRelation childRelation = new PackageRelation(child, requiredParam, optionalParam, forbiddenParam,
                                                                useRelationTerm);
            return AddRelationToRelatedChilds(childRelation);
        }

        internal PackageRelation AddRelationToRelatedChilds(PackageRelation childRelation)
        {
            return AddRelationToRelationList(childRelation, true);
        }

        internal PackageRelation AddRelationToRelatedParents(Package parent, bool isRequired, bool isOptional,
                                                             bool isForbidden, string useRelationTerm)
        {
            PackageRelation parentRelation = new PackageRelation(parent, isRequired, isOptional, isForbidden,
                                                                 useRelationTerm);
            return AddRelationToRelatedParents(parentRelation);
        }

        internal PackageRelation AddRelationToRelatedParents(PackageRelation parentRelation)
        {
            return AddRelationToRelationList(parentRelation, false);
        }

        private PackageRelation AddRelationToRelationList(PackageRelation relation, bool insertAsChildRelation)
        {
            if (null == relation)
                throw new ArgumentNullException("relation", "relation must not be null.");

            // The same routine fills both lists; the flag selects which one, and the loop check
            // below runs for both.
            List<PackageRelation> RelationList = insertAsChildRelation ? WritableRelatedChilds : WritableRelatedParents;

            Package destination = relation.DestinationPackage;
            foreach (PackageRelation existingRelation in RelationList)
            {
                // An existing relation to the same package with the same three flags is returned
                // as is, so repeat calls do not create duplicates; the dependency expression is
                // not compared, and the existing one is kept.
                if (ReferenceEquals(destination, existingRelation.DestinationPackage))
                {
                    if (relation.IsRequired != existingRelation.IsRequired ||
                        relation.IsOptional != existingRelation.IsOptional ||
                        relation.IsForbidden != existingRelation.IsForbidden)
                    {
                        throw new RelationAlreadyExistsException("The relation from package \"" + Name +
                                                                 "\" to package \"" + destination.Name +
                                                                 "\" already exists.");
                    }
                    
                    return existingRelation;
                }
            }

            // Only a direct self-relation is rejected; longer cycles through other packages are
            // not detected here.
            if (ReferenceEquals(destination, this))
            {
                throw new NoLoopAllowedException("The addition of package \"" + Name + "\" as child of \"" +
                                                 destination.Name + "\" would create a loop.");
            }

            RelationList.Add(relation);
            return relation;
        }

        private void AddSetupRelation(string destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination", "must not be null.");
            }

            // Setup destinations are compared by string equality; a destination already present is
            // ignored silently.
            SetupRelation existingSetup = relatedSetups.FirstOrDefault(x => x.DestinationPackage.Equals(destination));
            if (existingSetup != null)
            {
                return;
            }

            SetupRelation setupRelation = new SetupRelation(destination);

            relatedSetups.Add(setupRelation);
        }

        /// <summary>
        /// Finds the first ancestor which is accepted by the ReturnThisPackage Delegate.
        /// </summary>
        /// <param name="returnThisPackage">Callback function.</param>
        /// <returns>First accepted Ancestor Package.</returns>
        public Package WalkParentsRecursively(ReturnThisPackage returnThisPackage)
        {
            // Depth-first: each parent is tested before its own ancestors, and the first match in
            // list order wins. A cycle among parents would recurse without end.
            foreach (PackageRelation childRelation in RelatedParents)
            {
                if (returnThisPackage(childRelation.DestinationPackage))
                    return childRelation.DestinationPackage;

                Package possiblePackage = childRelation.DestinationPackage.WalkParentsRecursively(returnThisPackage);
                if (null != possiblePackage)
                    return possiblePackage;
            }

            return null;
        }

        /// <summary>
        /// Finds the first child which is accepted by the ReturnThisPackage Delegate.
        /// </summary>
        /// <param name="returnThisPackage">Callback function.</param>
        /// <returns>First accepted Child Package.</returns>
        public Package WalkChildsRecursively(ReturnThisPackage returnThisPackage)
        {
            foreach (PackageRelation childRelation in RelatedChilds)
            {
                if (returnThisPackage(childRelation.DestinationPackage))
                    return childRelation.DestinationPackage;

                Package possiblePackage = childRelation.DestinationPackage.WalkChildsRecursively(returnThisPackage);
                if (null != possiblePackage)
                    return possiblePackage;
            }
            return null;
        }

        /// <summary>
        /// Collects all the packages that were walked to find the child package.
        /// It does not include the child package itself.
        /// </summary>
        /// <param name="returnThisPackage">Callback function.</param>
        /// <returns>List of Packages.</returns>
        public IList<Package> GetPathToChild(ReturnThisPackage returnThisPackage)
        {
            // The path holds the packages from the first child down to the match, including the
            // match itself; null means no match was found.
            List<Package> callStack = new List<Package>();
            if (!WalkChildsRecursively(callStack, returnThisPackage))
                return null;

            return callStack;
        }

        private bool WalkChildsRecursively(List<Package> callStack, ReturnThisPackage returnThisPackage)
        {
            foreach (PackageRelation childRelation in RelatedChilds)
            {
                callStack.Add(childRelation.DestinationPackage);
                if (returnThisPackage(childRelation.DestinationPackage))
                    return true;

                if (childRelation.DestinationPackage.WalkChildsRecursively(callStack, returnThisPackage))
                    return true;

                // Backtracking: a branch without a match is removed so that only the successful
                // path stays on the stack.
                callStack.RemoveAt(callStack.Count - 1);
            }
            return false;
        }

        /// <summary>
        /// Collects all the packages that were walked to find the parent package.
        /// It does not include the parent package itself.
        /// </summary>
        /// <param name="returnThisPackage">Callback function.</param>
        /// <returns>List of Packages.</returns>
        public IList<Package> GetPathToParent(ReturnThisPackage returnThisPackage)
        {
            List<Package> callStack = new List<Package>();
            if (!WalkParentsRecursively(callStack, returnThisPackage))
                return null;

            return callStack;
        }

        private bool WalkParentsRecursively(List<Package> callStack, ReturnThisPackage returnThisPackage)
        {
            foreach (PackageRelation parentRelation in RelatedParents)
            {
                callStack.Add(parentRelation.DestinationPackage);
                if (returnThisPackage(parentRelation.DestinationPackage))
                    return true;

                if (parentRelation.DestinationPackage.WalkParentsRecursively(callStack, returnThisPackage))
                    return true;

                // Backtracking: a parent whose ancestors gave no match is popped before trying the
                // next parent.
                callStack.RemoveAt(callStack.Count - 1);
            }

            return false;
        }

        #endregion

        #region standard methods

        /// <summary>
        /// Returns the name of the package.
        /// </summary>
        /// <returns>The name of the package.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Package(");
            sb.Append(Name);
            sb.Append(")");

            return sb.ToString();
        }

        #endregion
    }
}
