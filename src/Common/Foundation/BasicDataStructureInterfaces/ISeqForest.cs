/*
 * Describes a forest whose nodes are identified by the sequence of values leading to them, so
 * child and leaf queries take a whole path instead of a single node, singly or in batches.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ISeqForest<T>
	{
		/// <param name="seq">Leading IEnumerable</param>
		IEnumerable<T> Children(IEnumerable<T> seq);
		/// <param name="seqs">Leading IEnumerable</param>
		IEnumerable<IEnumerable<T>> Children(IEnumerable<IEnumerable<T>> seqs);
		/// <param name="seq">Leading IEnumerable</param>
		bool IsLeaf(IEnumerable<T> seq);
		/// <param name="seqs">Leading IEnumerable</param>
		IEnumerable<bool> IsLeaf(IEnumerable<IEnumerable<T>> seqs);
		/// <summary>
		/// Handlers receive the forest itself as sender.
		/// </summary>
		event VoidFunctor<ISeqForest<T>, SeqForestChangedEventArgs<T>> Changed;
	}
}
