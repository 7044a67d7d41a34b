/*
 * Read-only view of a forest of T nodes: top nodes, children and leaf tests, each with a batch
 * form over a sequence of nodes, plus a Changed event carrying ForestChangedEventArgs.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IForest<T>
	{
		IEnumerable<T> TopNodes { get; }
		IEnumerable<T> Children(T t);
		IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN);
		bool IsLeaf(T t);
		IEnumerable<bool> IsLeaf(IEnumerable<T> eN);
		event VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> Changed;
	}
}
