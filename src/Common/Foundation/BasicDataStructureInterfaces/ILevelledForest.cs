/*
 * Describes a forest browsed from its top nodes, where child and leaf queries take a level number
 * with each node, singly or in batches of level-node pairs.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ILevelledForest<T>
	{
		IEnumerable<T> TopNodes { get; }
		IEnumerable<T> Children(int level, T t);
		IEnumerable<IEnumerable<T>> Children(IEnumerable<Pair<int, T>> eN);
		bool IsLeaf(int level, T t);
		IEnumerable<bool> IsLeaf(IEnumerable<Pair<int, T>> eN);
		event VoidFunctor<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> Changed;
	}
}
