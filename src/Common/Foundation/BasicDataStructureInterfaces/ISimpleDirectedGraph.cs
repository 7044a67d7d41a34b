/*
 * Describes a directed graph without edge objects, giving predecessor and successor sets per node,
 * the full node set and the sets of nodes lacking predecessors or successors.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ISimpleDirectedGraph<T>
	{
		IReadSet<T> GetPredecessors(T node);
		IReadSet<T> GetSuccessors(T node);
		IReadSet<T> NodeSet { get; }
		IReadSet<T> NoPredecessorSet { get; }
		IReadSet<T> NoSuccessorSet { get; }
		event VoidFunctor<ISimpleDirectedGraph<T>, SimpleDirectedGraphChangedEventArgs<T>> Changed;
	}
}
