using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.DirectedGraph
{
	/// <summary>
	/// Represents a functor based implementation of directed graph.
	/// </summary>
	[ComVisible(false)]
	public class FunctorBasedDirectedGraph<N, E> : DirectedGraph.DirectedGraphBase<N, E>
	{
		#region Fields
		/// <summary>
		/// Set of nodes.
		/// </summary>
		IReadSet<N> nodeSet;

		/// <summary>
		/// Comparer for the nodes.
		/// </summary>
		System.Collections.Generic.IEqualityComparer<N> nodeEqualityComparer;

		/// <summary>
		/// Set of edges.
		/// </summary>
        IReadSet<E> edgeSet;

		/// <summary>
		/// Comparer for the edges.
		/// </summary>
		System.Collections.Generic.IEqualityComparer<E> edgeEqualityComparer;

		/// <summary>
		/// Set with nodes without predecessor.
		/// </summary>
        IReadSet<N> noPredecessorSet;

		/// <summary>
		/// Set with nodes without successor.
		/// </summary>
        IReadSet<N> noSuccessorSet;

		/// <summary>
		/// Functor for getting outgoing edges.
		/// </summary>
        Functor<N, IReadSet<E>> getOutgoingEdgesFunctor;

		/// <summary>
		/// Functor for getting incoming edges.
		/// </summary>
        Functor<N, IReadSet<E>> getIncomingEdgesFunctor;

		/// <summary>
		/// Functor for getting origin of an edge.
		/// </summary>
		Functor<E, N> getOriginFunctor;

		/// <summary>
		/// Functor for getting destination of an edge.
		/// </summary>
		Functor<E, N> getDestinationFunctor;
		#endregion

		#region Set-Methods
		/// <summary>
		/// Sets the node set.
		/// </summary>
        public void SetNodeSet(IReadSet<N> nS)
		{
			// None of the setters check their argument; a graph reading a value that was never set
			// returns null or fails at the call.
			nodeSet = nS;
		}

		/// <summary>
		/// Sets the node equality comparer.
		/// </summary>
		public void SetNodeEqualityComparer(System.Collections.Generic.IEqualityComparer<N> eC)
		{
			nodeEqualityComparer = eC;
		}

		/// <summary>
		/// Sets the edge set.
		/// </summary>
        public void SetEdgeSet(IReadSet<E> eS)
		{
			edgeSet = eS;
		}

		/// <summary>
		/// Sets the edge equality comparer.
		/// </summary>
		public void SetEdgeEqualityComparer(System.Collections.Generic.IEqualityComparer<E> eC)
		{
			edgeEqualityComparer = eC;
		}

		/// <summary>
		/// Sets the set of nodes without predecessor.
		/// </summary>
        public void SetNoPredecessorSet(IReadSet<N> nPS)
		{
			noPredecessorSet = nPS;
		}

		/// <summary>
		/// Sets the set of nodes without successor.
		/// </summary>
        public void SetNoSuccessorSet(IReadSet<N> nSS)
		{
			noSuccessorSet = nSS;
		}

		/// <summary>
		/// Sets the functor to get outgoing edges.
		/// </summary>
        public void SetGetOutgoingEdgesFunctor(Functor<N, IReadSet<E>> f)
		{
			getOutgoingEdgesFunctor = f;
		}
		
        /// <summary>
		/// Sets the functor to get incoming edges.
		/// </summary>
        public void SetGetIncomingEdgesFunctor(Functor<N, IReadSet<E>> f)
		{
			getIncomingEdgesFunctor = f;
		}

		/// <summary>
		/// Sets the functor to get the origin of an edge.
		/// </summary>
		public void SetGetOriginFunctor(Functor<E, N> f)
		{
			getOriginFunctor = f;
		}

		/// <summary>
		/// Sets the functor to get the destination of an edge.
		/// </summary>
		public void SetGetDestinationFunctor(Functor<E, N> f)
		{
			getDestinationFunctor = f;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public FunctorBasedDirectedGraph()
		{
			// Only the comparers have defaults; the sets and functors stay null until they are
			// set.
			nodeEqualityComparer = System.Collections.Generic.EqualityComparer<N>.Default;
			edgeEqualityComparer = System.Collections.Generic.EqualityComparer<E>.Default;
        }
		#endregion

		#region Properties
		/// <summary>
		/// Returns the set of nodes.
		/// </summary>
		public override IReadSet<N> NodeSet
		{
			get
			{
				// The sets are returned as given, with no check that they agree with what the
				// functors return.
				return nodeSet;
			}
		}

		/// <summary>
		/// Returns the comparer for the nodes.
		/// </summary>
		public override System.Collections.Generic.IEqualityComparer<N> NodeEquality
		{
			get
			{
				return nodeEqualityComparer;
			}
		}

		/// <summary>
		/// Returns the set of edges.
		/// </summary>
		public override IReadSet<E> EdgeSet
		{
			get
			{
				return edgeSet;
			}
		}

		/// <summary>
		/// Returns the comparer for the edges.
		/// </summary>
		public override System.Collections.Generic.IEqualityComparer<E> EdgeEquality
		{
			get
			{
				return edgeEqualityComparer;
			}
		}

		/// <summary>
		/// Returns nodes without predecessor.
		/// </summary>
		public override IReadSet<N> NoPredecessorSet
		{
			get
			{
				return noPredecessorSet;
			}
		}

		/// <summary>
		/// Returns nodes without successor.
		/// </summary>
		public override IReadSet<N> NoSuccessorSet
		{
			get
			{
				return noSuccessorSet;
			}
		}
		#endregion

		#region Methods
		public override IReadSet<E> GetOutgoingEdges(N node)
		{
			// Calling this before SetGetOutgoingEdgesFunctor throws NullReferenceException.
			return getOutgoingEdgesFunctor(node);
		}

		public override IReadSet<E> GetIncomingEdges(N node)
		{
			return getIncomingEdgesFunctor(node);
		}

		public override N GetOrigin(E edge)
		{
			return getOriginFunctor(edge);
		}

		public override N GetDestination(E edge)
		{
			return getDestinationFunctor(edge);
		}
		#endregion
	}
}
