using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SeqForest
{
	/// <summary>
	/// A functor based seq forest calc information using given functors to get the successors
	/// of a sequence.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FunctorBasedSeqForest<T> : BasicSeqForest<T>
	{
		Functor<IEnumerable<T>,IEnumerable<T>> childrenFunctor;
		
		Functor<IEnumerable<T>,bool> isLeafFunctor;
		
		public void SetChildrenFunctor(Functor<IEnumerable<T>,IEnumerable<T>> childrenFunctor)
		{
			this.childrenFunctor = childrenFunctor;
		}
		
		/// <summary>
		/// Sets an optional special isLeaf Functor.
		/// The given functor should always return true for leafes
		/// of the underlying forest.
		/// When no such functor is given the method 
		/// BasicSeqForest.IsLeaf(IEnumerable));
		/// will be used
		/// </summary>
		public void SetIsLeafFunctor(Functor<IEnumerable<T>,bool> isLeafFunctor)
		{
			this.isLeafFunctor = isLeafFunctor;
		}

		#region ISeqForest implementation

		public override bool IsLeaf(IEnumerable<T> seq)
		{
			// Copied to a local so a concurrent SetIsLeafFunctor cannot turn it null between the
			// check and the call.
			Functor<IEnumerable<T>,bool> iLF = isLeafFunctor;
			if(iLF!=null)
			{
				return iLF(seq);
			}
			else
			{
				// Without a leaf functor the leaf test computes Children, so the children functor
				// must be set.
				return base.IsLeaf(seq);
			}
		}
		
		public override IEnumerable<T> Children(IEnumerable<T> seq)
		{
			// Throws if SetChildrenFunctor was never called.
			return childrenFunctor(seq);
		}

		#endregion
	}
}
