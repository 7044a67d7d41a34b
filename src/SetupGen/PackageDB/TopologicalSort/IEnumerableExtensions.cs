using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB.TopologicalSort {
	/// <summary>
	/// These extension methods let an ordering be stated from either side. followers.After(p)
	/// records it on p, and predecessors.Before(f) records it on f.
	/// </summary>
	[ComVisible(false)]
	public static class IEnumerableExtensions {
		#region Internal Methods

		internal static bool IsEmpty<T>(this IEnumerable<T> e) {
			// Advances at most one element, so a lazy sequence runs only its first step.
			return !e.GetEnumerator().MoveNext();
		}

		#endregion Internal Methods

		#region Public Methods

		/// <summary>
		/// Orders followers as predecessor's before relations.
		/// </summary>
		public static OrderedPackage After(this IEnumerable<OrderedPackage> followers,
															OrderedPackage predecessor) {
			// Returns the predecessor so further calls can chain from it.
			predecessor.Before(followers);
			return predecessor;
		}

		/// <summary>
		/// Orders followers as predecessor's before relations.
		/// </summary>
		public static IEnumerable<OrderedPackage> After(this IEnumerable<OrderedPackage> followers,
														 params OrderedPackage[] predecessors) {
			// The cast selects the IEnumerable overload. Without it, the array would bind to this
			// params overload again and recurse endlessly.
			return After(followers, predecessors as IEnumerable<OrderedPackage>);
		}

		/// <summary>
		/// Orders followers as predecessors's before relations.
		/// </summary>
		public static IEnumerable<OrderedPackage> After(this IEnumerable<OrderedPackage> followers,
														 IEnumerable<OrderedPackage> predecessors) {
			foreach(OrderedPackage predecessor in predecessors)
				predecessor.Before(followers);
			return predecessors;
		}

		/// <summary>
		/// Orders predecessors as follower's after relations.
		/// </summary>
		public static OrderedPackage Before(this IEnumerable<OrderedPackage> predecessors,
															 OrderedPackage follower) {
			follower.After(predecessors);
			return follower;
		}

		/// <summary>
		/// Orders predecessors as followers's after relations.
		/// </summary>
		public static IEnumerable<OrderedPackage> Before(this IEnumerable<OrderedPackage> predecessors,
														 params OrderedPackage[] followers) {
			// Needs the same cast as the params After overload.
			return Before(predecessors, followers as IEnumerable<OrderedPackage>);
		}

		/// <summary>
		/// Orders predecessors as followers's after relations.
		/// </summary>
		public static IEnumerable<OrderedPackage> Before(this IEnumerable<OrderedPackage> predecessors,
														 IEnumerable<OrderedPackage> followers) {
			foreach(OrderedPackage follower in followers)
				follower.After(predecessors);
			// Returns the followers, not the predecessors, so a chain continues from the later
			// packages.
			return followers;
		}

		#endregion Public Methods
	}
}
