/*
 * Declares a nested network of blocks of type B and ports of type P, reachable downward from a top
 * block, where each port maps to a block and links to other ports on an outer and an inner side,
 * with comparers for both. Narrower networks are derived by choosing a new top block, limiting
 * depth or filtering the contents.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IDataflowNetwork<B, P>
	{
		B TopBlock { get; }
		bool IsTopBlock(B block);
		IEnumerable<B> GetContainedBlocks(B parent);
		B GetParentBlock(B block);
		IEqualityComparer<B> BlockEqualityComparer { get; }
		IEnumerable<P> GetPorts(B block);
		B GetOwningBlock(P p);
		IEqualityComparer<P> PortEqualityComparer { get; }
		IEnumerable<P> GetOuterSuccessors(P port);
		IEnumerable<P> GetInnerSuccessors(P port);
		IEnumerable<P> GetOuterPredecessors(P port);
		IEnumerable<P> GetInnerPredecessors(P port);
		IDataflowNetwork<B, P> GetSubDataflowNetwork(B newTopBlock);
		IDataflowNetwork<B, P> GetLimitedHierarchyDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isLeafFunctor);
		/// <summary>
		/// Both predicates are typed on the network and a block or port and yield a bool that
		/// decides what stays in the subset.
		/// </summary>
		IDataflowNetwork<B, P> GetSubSetDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isBlockContained, Functor<IDataflowNetwork<B, P>, P, bool> isPortContained);
		IDirectedGraph<B, Pair<P, P>> GetConnectionGraph(B block);
	}
}
