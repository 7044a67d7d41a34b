using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Main interface for the External Selection approach. Client components shall operate on IReadSet&lt;T&gt;
	/// and not access the implementation class directly. For DiD selection will be implemented (or with a default
	/// selection handled with SelectionHandlerCollective base class).
	/// The approach is to avoid any usage of events and for all access methods standard IEnumerable&lt;T&gt;
	/// functions are exposed to be usable with Linq.
	/// </summary>
    [ComVisible(false)]
    public interface ISelectionProvider<T>
	{
		/// <summary>
		/// Provides read access for the current selection
		/// </summary>
        IReadSet<T> SelectionReadSet { get; }

		/// <summary>
		/// Only for instrumentation or selection implementation itself
		/// </summary>
		IChangeSet<T> SelectionChangeSet { get; }
	}
}
