using System;
using System.Text;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB {
	/// <summary>
	/// This class is a base class which holds all relevant information about a
	/// <see cref="SetupRelation"/> in PackageDB.
	/// </summary>
	[ComVisible(false)]
	public class SetupRelation {
		#region Private Fields

		/// <summary>
		/// The destination is readonly and cannot change after construction, so wrappers may copy
		/// it once.
		/// </summary>
		private readonly string destinationPackage;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// A null destination throws. An empty string is accepted here.
		/// </summary>
		protected internal SetupRelation(string destination) {
			if(destination == null)
				throw new ArgumentNullException("The parameter destination is null.");
			destinationPackage = destination;
		}

		private SetupRelation() { }

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets the destination of setup relation. The destination is determined by a string containing
		/// the name of the destination package.
		/// </summary>
		public string DestinationPackage {
			get {
				return destinationPackage;
			}
		}

		#endregion Public Properties

		#region Public Methods

		public override string ToString() {
			StringBuilder sb = new StringBuilder();

			sb.Append("SetupRelation(");
			sb.Append(DestinationPackage);
			sb.Append(")");

			return sb.ToString();
		}

		#endregion Public Methods
	}
}
