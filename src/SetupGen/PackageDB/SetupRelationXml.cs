using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class represents a XML setup relation, which is the serializable
	/// form of the <see cref="SetupRelation"/> class.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class SetupRelationXml {
		#region Private Fields

		string destination;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Only the destination name is kept; nothing else of the relation is serialized.
		/// </summary>
		public SetupRelationXml(SetupRelation packageRelation) {
			this.DestinationPackage = packageRelation.DestinationPackage;
		}

		/// <summary>
		/// Builds a setup relation that points at the given package by its name.
		/// </summary>
		public SetupRelationXml(Package destinationParam) {
			this.DestinationPackage = destinationParam.Name;
		}

		protected SetupRelationXml() { }

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the destination of a setup relation. The destination is determined by a string containing
		/// the name of the destination package.
		/// </summary>
		[XmlAttribute]
		public string DestinationPackage {
			// The value is not validated. A file may leave it null or empty, and readers must
			// allow for that.
			get { return destination; }
			set { destination = value; }
		}

		#endregion Public Properties
	}
}
