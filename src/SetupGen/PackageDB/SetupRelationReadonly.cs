using System.Runtime.InteropServices;

using torneTec.SetupGen.PackageDB.Interfaces;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class represents a readonly setup relation. It wraps a setup relation and thus
	/// prevents sub-trees from being corrupted.
	/// </summary>
	[ComVisible(false)]
	public class SetupRelationReadonly : ISetupRelationReadonly {
		#region Private Fields

		private readonly string destinationPackageReadonly;
		private readonly SetupRelation wrappedSetupRelation;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Creates a setup relation readonly from a given setup relation.
		/// </summary>
		public SetupRelationReadonly(SetupRelation packageRelation) {
			// Caches the destination at construction. Because SetupRelation's destination is
			// readonly, the copy always matches the wrapped relation. A null argument throws on
			// the next line.
			wrappedSetupRelation = packageRelation;
			destinationPackageReadonly = packageRelation.DestinationPackage;
		}

		/// <summary>
		/// Constructor for derived classes.
		/// </summary>
		protected SetupRelationReadonly() { }

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets the destination of setup relation. The destination is determined by a string containing
		/// the name of the destination package.
		/// </summary>
		public string DestinationPackage {
			// Reads the cached copy, not the wrapped relation.
			get { return DestinationPackageReadonly; }
		}

		#endregion Public Properties

		#region Internal Properties

		internal string DestinationPackageReadonly {
			get { return destinationPackageReadonly; }
		}

		#endregion Internal Properties

		#region Internal Properties

		/// <summary>
		/// The setup relation wrapped by this instance.
		/// </summary>
		internal SetupRelation WrappedPackageRelation {
			get { return wrappedSetupRelation; }
		}

		#endregion Internal Properties
	}
}
