using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class represents a XML package. <see cref="PackageXml"/>
	/// stores the package data, like child relations, setup relations
	/// or license information.
	/// </summary>
	[Serializable]
	[XmlRoot(IsNullable = false, ElementName = "Package")]
	[ComVisible(false)]
	public class PackageXml {
		#region Private Fields

		/// <summary>
		/// The maximum length of <see cref="UIName"/>.
		/// </summary>
		public const int UINameMaxLength = 64;

		/// <summary>
		/// The maximum length of <see cref="UIDescription"/>
		/// </summary>
		public const int UIDescriptionMaxLength = 255;

		/// <summary>
		/// The maximum length of <see cref="ExpansionID"/>.
		/// </summary>
		public const int ExpansionIdMaxLength = 64;

		/// <summary>
		/// A null flag means the value is absent, and the matching Specified getter reports that to
		/// the serializer.
		/// </summary>
		Guid packageGuid;
		bool? isVisible;
		bool isVisibleSpecified;
		bool? isShared;
		bool isSharedSpecified;
		bool? isPermanent;
		bool isPermanentSpecified;
		bool? needsBootStrapper;
		bool needsBootStrapperSpecified;

		string name = String.Empty;
		string uiName = String.Empty;
		string uiDescription = String.Empty;
		string expansionID = String.Empty;
		List<string> licenseInformation = new List<string>();
		List<PackageRelationXml> relatedChildRelations = new List<PackageRelationXml>();
		List<SetupRelationXml> relatedSetups = new List<SetupRelationXml>();

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Copies a Package into serializable form. The nullable flags are copied only when set, so
		/// unset ones stay null and are not written.
		/// </summary>
		public PackageXml(Package package) {
			Name = package.Name;
			UIName = package.UIName;
			UIDescription = package.UIDescription;
			ExpansionID = package.ExpansionID;
			GUID = package.GUID;
			LicenseInformation = package.LicenseInformation;
			if(package.Visible.HasValue) Visible = package.Visible;
			if(package.Permanent.HasValue) Permanent = package.Permanent;
			if(package.Shared.HasValue) Shared = package.Shared;
			if(package.NeedsBootstrapper.HasValue) NeedsBootstrapper = package.NeedsBootstrapper;

			foreach(PackageRelation relatedChild in package.RelatedChilds)
				RelatedChilds.Add(new PackageRelationXml(relatedChild));
			foreach(SetupRelation relatedSetup in package.RelatedSetups)
				RelatedSetups.Add(new SetupRelationXml(relatedSetup));
		}

		/// <summary>
		/// All four flags start null, so after deserialization a flag stays null unless the file
		/// supplies it.
		/// </summary>
		protected PackageXml() {
			Visible = null;
			Shared = null;
			Permanent = null;
			NeedsBootstrapper = null;
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the package.
		/// </summary>
		[XmlAttribute]
		public string Name {
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The name of the package, which is visible for users.
		/// </summary>
		public string UIName {
			get { return uiName; }
			set {
				// The serializer calls these setters while reading, so a null, empty or over-long
				// UIName in the file aborts deserialization. Valid length is 1 to 64. If the
				// element is absent, uiName keeps its initial empty string, which this setter
				// itself would reject.
				if(value == null)
					throw new ArgumentNullException("value", "UIName must not be null.");
				if(System.String.Empty == value)
					throw new ArgumentException("UIName must not be an empty string.", "value");
				if(UINameMaxLength < value.Length)
					throw new ArgumentException("UIName must not be longer than \""
						+ UINameMaxLength.ToString() + "\" characters.", "value");
				uiName = value;
			}
		}

		/// <summary>
		/// The description of a package.
		/// </summary>
		public string UIDescription {
			get { return uiDescription ?? String.Empty; }
			set {
				// Unlike UIName, an empty description is accepted. The limit is 255 characters.
				if(value == null)
					throw new ArgumentNullException("value", "UIDescription must not be null.");
				if(UIDescriptionMaxLength < value.Length)
					throw new ArgumentException("UIDescription must not be longer than \""
						+ UIDescriptionMaxLength.ToString() + "\" characters.", "value");
				uiDescription = value;
			}
		}

		public string ExpansionID {
			get { return expansionID; }
			set {
				// An empty ID is accepted, up to 64 characters.
				if(value == null)
					throw new ArgumentNullException("value", "ExpansionID must not be null.");
				if(ExpansionIdMaxLength < value.Length)
					throw new ArgumentException("ExpansionID must not be longer than \""
						+ ExpansionIdMaxLength.ToString() + "\" characters.", "value");
				expansionID = value;
			}
		}

		/// <summary>
		/// Gets or sets the package GUID.
		/// </summary>
		[XmlAttribute]
		public Guid GUID {
			get { return packageGuid; }
			set { packageGuid = value; }
		}

		/// <summary>
		/// Gets or sets a list of licenses, which are available for the package.
		/// </summary>
		public List<string> LicenseInformation {
			get { return licenseInformation; }
			set { licenseInformation = value; }
		}

		/// <summary>
		/// Gets or sets whether the package is visible to the user.
		/// </summary>
		public bool? Visible {
			get {
				return isVisible != null ? isVisible.Value : (bool?)null;
			}
			set {
				isVisible = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="Visible"/> attribute is set.
		/// </summary>
		[XmlIgnore]
		public bool VisibleSpecified {
			// The serializer writes Visible only when this returns true, that is, when a value is
			// set. Assigning this property does not change what the getter returns. The other
			// Specified properties below follow the same rule.
			get { return isVisible != null; }
			set { isVisibleSpecified = value; }
		}

		/// <summary>
		/// Gets or sets whether the package is shared.
		/// </summary>
		public bool? Shared {
			get {
				return isShared != null ? isShared.Value : (bool?)null;
			}
			set {
				isShared = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="Shared"/> attribute is set.
		/// </summary>
		[XmlIgnore]
		public bool SharedSpecified {
			get { return isShared != null; }
			set { isSharedSpecified = value; }
		}

		/// <summary>
		/// Gets or sets whether the package is installed permanent.
		/// </summary>
		public bool? Permanent {
			get {
				return isPermanent != null ? isPermanent.Value : (bool?)null;
			}
			set {
				isPermanent = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="Permanent"/> attribute is set.
		/// </summary>
		[XmlIgnore]
		public bool PermanentSpecified {
			get { return isPermanent != null; }
			set { isPermanentSpecified = value; }
		}

		/// <summary>
		/// Gets or sets whether the package needs an bootstrapper.
		/// </summary>
		public bool? NeedsBootstrapper {
			get {
				return needsBootStrapper != null ? needsBootStrapper.Value : (bool?)null;
			}
			set {
				needsBootStrapper = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="NeedsBootstrapper"/> attribute is set.
		/// </summary>
		[XmlIgnore]
		public bool NeedsBootstrapperSpecified {
			get { return needsBootStrapper != null; }
			set { needsBootStrapperSpecified = value; }
		}

		/// <summary>
		/// Gets or sets a list of relations, which represent the children of such a package.
		/// </summary>
		[XmlArray("RelatedChildren")]
		[XmlArrayItem("PackageRelation")]
		public virtual List<PackageRelationXml> RelatedChilds {
			get { return relatedChildRelations; }
			set {
				// Contents are copied into the existing list, so the getter always hands out the
				// same instance. Because the list is cleared first, assigning this property its
				// own list empties it. A null value throws.
				relatedChildRelations.Clear();
				foreach(PackageRelationXml relation in value)
					relatedChildRelations.Add(relation);
			}
		}

		/// <summary>
		/// Gets or sets a list of relations, which represent the setup dependencies
		/// of such a package.
		/// </summary>
		[XmlArray("RelatedSetups")]
		[XmlArrayItem("SetupRelation")]
		public virtual List<SetupRelationXml> RelatedSetups {
			get { return relatedSetups; }
			set {
				// Uses the same copy-in-place rule as RelatedChilds.
				relatedSetups.Clear();
				foreach(SetupRelationXml relation in value)
					relatedSetups.Add(relation);
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Returns the name of this instance as string (debugging purposes).
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();

			sb.Append("PackageXml(");
			sb.Append(Name);
			sb.Append(")");

			return sb.ToString();
		}

		#endregion Public Methods
	}
}
