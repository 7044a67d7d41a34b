/*
 * Describes a read-only directed graph whose nodes N and edges E are exposed as read sets, with
 * each edge resolved to an origin and a destination node.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IDirectedGraph<N, E>
	{
		IReadSet<N> NodeSet { get; }
		IReadSet<N> NoPredecessorSet { get; }
		IReadSet<N> NoSuccessorSet { get; }
		IEqualityComparer<N> NodeEquality { get; }
		IReadSet<E> EdgeSet { get; }
		IEqualityComparer<E> EdgeEquality { get; }
		IReadSet<E> GetOutgoingEdges(N node);
		IReadSet<E> GetIncomingEdges(N node);
		N GetOrigin(E edge);
		N GetDestination(E edge);
		IDirectedGraph<N, E> ReverseGraph { get; }
		IForest<N> NodeForest { get; }
		/// <summary>
		/// Handlers receive the graph itself as sender along with the change arguments.
		/// </summary>
		event VoidFunctor<IDirectedGraph<N, E>, DirectedGraphChangedEventArgs<N, E>> Changed;
	}
}
