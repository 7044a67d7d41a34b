/*
 * Presents another directed graph with every edge turned around, without copying it. Origin and
 * destination, incoming and outgoing edges, and the no-predecessor and no-successor sets are
 * swapped. The node set, the edge set and both comparers pass through unchanged. Changes of the
 * base graph are raised again from this view.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.DirectedGraph
{
	[ComVisible(false)]
	public class ReverseDirectedGraph<N, E> : DirectedGraph.DirectedGraphBase<N, E>
	{
		#region Fields
		IDirectedGraph<N, E> baseGraph;
		#endregion

		#region Constructors
		public ReverseDirectedGraph(IDirectedGraph<N, E> baseGraph)
		{
			{
				this.baseGraph = baseGraph;
				// h forwards each change of the base graph through this view's own wrapper, so
				// listeners see this view as sender; the same h is used to add and to remove the
				// subscription.
				VoidFunctor<IDirectedGraph<N, E>, DirectedGraphChangedEventArgs<N, E>> h =
					delegate(IDirectedGraph<N, E> sender, DirectedGraphChangedEventArgs<N, E> eA)
					{
						this.ChangedWrapper.RaiseEvent(this, eA);
					};
				this.ChangedWrapper.SetConnectFunctors(delegate
					{
						this.baseGraph.Changed += h;
					},
					delegate
					{
					this.baseGraph.Changed -= h;
					});
			}
		}
		#endregion

		#region Properties
		public override IReadSet<N> NodeSet
		{
			get
			{
				return baseGraph.NodeSet;
			}
		}

		/// <summary>
		/// A node with no successor in the base graph has no predecessor once the edges are
		/// reversed.
		/// </summary>
		public override IReadSet<N> NoPredecessorSet
		{
			get
			{
				return baseGraph.NoSuccessorSet;
			}
		}

		public override IReadSet<N> NoSuccessorSet
		{
			get
			{
				return baseGraph.NoPredecessorSet;
			}
		}

		public override System.Collections.Generic.IEqualityComparer<N> NodeEquality
		{
			get
			{
				return baseGraph.NodeEquality;
			}
		}

		public override IReadSet<E> EdgeSet
		{
			get
			{
				return baseGraph.EdgeSet;
			}
		}

		public override System.Collections.Generic.IEqualityComparer<E> EdgeEquality
		{
			get
			{
				return baseGraph.EdgeEquality;
			}
		}
		#endregion

		#region Methods
		public override IReadSet<E> GetOutgoingEdges(N node)
		{
			return baseGraph.GetIncomingEdges(node);
		}

		public override IReadSet<E> GetIncomingEdges(N node)
		{
			return baseGraph.GetOutgoingEdges(node);
		}

		/// <summary>
		/// For a base edge from a to b, this view reports origin b and destination a.
		/// </summary>
		public override N GetOrigin(E edge)
		{
			return baseGraph.GetDestination(edge);
		}

		public override N GetDestination(E edge)
		{
			return baseGraph.GetOrigin(edge);
		}

        /// <summary>
        /// Returns a directed graph with the reverse direction.
        /// </summary>
        public override IDirectedGraph<N, E> ReverseGraph
        {
            // Reversing a reverse view gives back the base graph itself, not a wrapper around a
            // wrapper.
            get
            {
                return this.baseGraph;
            }
        }

        #endregion
    }
}
