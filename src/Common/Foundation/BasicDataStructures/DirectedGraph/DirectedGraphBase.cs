/*
 * Supplies the shared behaviour of the directed graph classes. Derived classes implement the four
 * edge lookups, while the set properties fall back to null and the comparers fall back to default
 * comparers unless overridden. Change notification runs through the public ChangedWrapper field:
 * the Changed event adds and removes handlers on it, and both RaiseEvent overloads fire it with
 * this graph as sender. ReverseGraph and NodeForest build views that read this graph through its
 * virtual members and pass on its changes.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.DirectedGraph
{
	/// <summary>
	/// Base class for implementations of directed graphs.
	/// </summary>
	[ComVisible(false)]
	public abstract class DirectedGraphBase<N, E> : IDirectedGraph<N, E>
	{
		#region Fields
        /// <summary>
        /// Provides an event wrapper for the changed event.
        /// </summary>
        public torneTec.Common.Foundation.BasicDataStructures.Misc.EventWrapper<IDirectedGraph<N, E>, DirectedGraphChangedEventArgs<N, E>> ChangedWrapper;
		#endregion

		#region Methods
		public abstract IReadSet<E> GetOutgoingEdges(N node);

		public abstract IReadSet<E> GetIncomingEdges(N node);

		public abstract N GetOrigin(E edge);

		public abstract N GetDestination(E edge);
		#endregion

		#region Properties
		/// <summary>
		/// Returns null unless a derived class overrides it; the same holds for NoPredecessorSet,
		/// NoSuccessorSet and EdgeSet.
		/// </summary>
		public virtual IReadSet<N> NodeSet
		{
			get
			{
				return null;
			}
		}

		public virtual IReadSet<N> NoPredecessorSet
		{
			get
			{
				return null;
			}
		}

		public virtual IReadSet<N> NoSuccessorSet
		{
			get
			{
				return null;
			}
		}

		public virtual System.Collections.Generic.IEqualityComparer<N> NodeEquality
		{
			get
			{
				return System.Collections.Generic.EqualityComparer<N>.Default;
			}
		}

		public virtual IReadSet<E> EdgeSet
		{
			get
			{
				return null;
			}
		}

		public virtual System.Collections.Generic.IEqualityComparer<E> EdgeEquality
		{
			get
			{
				return System.Collections.Generic.EqualityComparer<E>.Default;
			}
		}

		/// <summary>
		/// Each read creates a new reverse wrapper around this graph.
		/// </summary>
		public virtual IDirectedGraph<N, E> ReverseGraph
		{
			get
			{
				return new ReverseDirectedGraph<N, E>(this);
			}
		}

		/// <summary>
		/// Returns a node forest for this directed graph.
		/// </summary>
		public virtual IForest<N> NodeForest
		{
			get
			{
				// The roots delegate reads NoPredecessorSet when the forest calls it, not when the
				// forest is built, so it sees the graph as it is at that moment.
				FunctorBasedForest<N> forest = new FunctorBasedForest<N>
					(
                        delegate
                        {
							return this.NoPredecessorSet;
						}
					);

				// Children of a node are the destinations of its outgoing edges; for edges a->b
				// and a->c, node a gets children b and c.
				forest.ChildNodesFunctor = delegate(N node)
					{
						System.Collections.Generic.IEnumerable<E> edges = this.GetOutgoingEdges(node);
						return GetDestinations(edges);
					};
				// h turns any change of the graph into a forest change with null arguments; the
				// cast selects the forest's RaiseEvent overload that takes ForestChangedEventArgs.
				VoidFunctor<IDirectedGraph<N, E>, DirectedGraphChangedEventArgs<N, E>> h =
					delegate(IDirectedGraph<N, E> sender, DirectedGraphChangedEventArgs<N, E> eA)
					{
						forest.RaiseEvent((ForestChangedEventArgs<N>)null);
					};
				// The forest's wrapper is handed both functors, and both use the same h instance,
				// so the removal undoes exactly the subscription that was added.
				forest.ChangedWrapper.ConnectFunctor = delegate
					{
						this.Changed += h;
					};
				forest.ChangedWrapper.UnConnectFunctor = delegate
				{
					this.Changed -= h;
				};
				return forest;
			}
		}

		/// <summary>
		/// The sequence is lazy: GetDestination runs for each edge only while the result is
		/// enumerated, and two edges to the same node yield that node twice.
		/// </summary>
		private System.Collections.Generic.IEnumerable<N> GetDestinations(System.Collections.Generic.IEnumerable<E> edges)
		{
			foreach (E edge in edges)
			{
				yield return GetDestination(edge);
			}
		}
		#endregion

		#region Manipulators
		/// <summary>
		/// Adds a delegate for the changed event.
		/// </summary>
		public virtual event VoidFunctor<IDirectedGraph<N, E>, DirectedGraphChangedEventArgs<N, E>> Changed
		{
			add
			{
				// ChangedWrapper is never assigned here; the struct sets itself up on the first
				// subscription.
				this.ChangedWrapper.Event += value;
			}
			remove
			{
				this.ChangedWrapper.Event -= value;
			}
		}

		/// <summary>
		/// Raises the changed event.
		/// </summary>
		public virtual void RaiseEvent(DirectedGraphChangedEventArgs<N, E> eA)
		{
			this.ChangedWrapper.RaiseEvent(this, eA);
		}

		/// <summary>
		/// Raises the event.
		/// </summary>
		public virtual void RaiseEvent(object sender, DirectedGraphChangedEventArgs<N, E> eA)
		{
			// The passed sender is dropped; the event goes out with this graph as sender.
			this.RaiseEvent(eA);
		}
		#endregion
	}
}
