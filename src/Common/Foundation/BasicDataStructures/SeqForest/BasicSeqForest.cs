using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SeqForest
{
	/// <summary>
	/// A base class for implementing ISeqForest.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class BasicSeqForest<T> : DisposableBase, ISeqForest<T>
	{

		/// <summary>
		/// The wrapping event for event firing
		/// </summary>
		public EventWrapper<ISeqForest<T>, SeqForestChangedEventArgs<T>> ChangedWrapper;



		#region ISeqForest implementation
		/// <summary>
		/// The very basic functionality. Every seq forest has to implement this method.
		/// This function returns for a given sequence the successors of it in terms of the
        /// underlying forest.
		/// </summary>
		/// <param name="seq"> the sequence in question</param>
		/// <returns>
		/// Returns the successors of the given sequence in terms of the
        /// underlying forest. The successors sequence may share items with the given sequence.
        /// </returns>
		public abstract IEnumerable<T> Children(IEnumerable<T> seq);

		/// <summary>
		/// In general one wants to extract the successors of a set of sequences of the underlying forest.
		/// This batch method enables a seq forest to perform a number of unknown (for the seq forest) 
		/// operations very fast using the batch processes methods of the underlying forest.
		/// </summary>
		/// <param name="seqs"> the sequences in question</param>
		/// <returns>
		/// the children of the given sequences. Note that the resulting object may share
		/// items with the coming sequences.
        /// The resulting enumerations have to be evaluated in parallel or in reverse order.
		/// (Always give the same objects a second time!)
		/// </returns>
		public virtual IEnumerable<IEnumerable<T>> Children(IEnumerable<IEnumerable<T>> seqs)
		{
			// Lazy: each child sequence is computed only when the caller advances to it, and the
			// input is read once in the same order.
			foreach(IEnumerable<T> seq in seqs)
			{
				yield return Children(seq);
			}
		}

		/// <summary>
		/// Is this sequence a leaf (!) node of the underlying forest?
		/// </summary>
		public virtual bool IsLeaf(IEnumerable<T> seq)
		{
			// Only checks whether Children yields anything, so at most one child needs to be
			// produced to decide.
			return CompareEnumerables.HasAtMostCountValues(Children(seq),0);
		}
		
		/// <summary>
		/// Is this sequence a leaf (!) node of the underlying forest?
		/// </summary>
		public virtual IEnumerable<bool> IsLeaf(IEnumerable<IEnumerable<T>> seqs)
		{
			foreach(IEnumerable<T> seq in seqs)
			{
				yield return IsLeaf(seq);
			}
		}
		
		/// <summary>
		/// ChangedWrapper is never assigned here; the struct sets itself up on the first
		/// subscription.
		/// </summary>
		public virtual event VoidFunctor<ISeqForest<T>, SeqForestChangedEventArgs<T>> Changed
		{
			add
			{
				ChangedWrapper.Event += value;
			}
			remove
			{
				ChangedWrapper.Event -= value;
			}
		}

		public virtual void RaiseEvent(SeqForestChangedEventArgs<T> eA)
		{
			ChangedWrapper.RaiseEvent(this, eA);
		}
		
		/// <summary>
		/// Matches the standard event handler shape so it can be hooked to plain events; the sender
		/// and arguments are dropped and null args are raised.
		/// </summary>
		public virtual void RaiseEvent(object sender, EventArgs e)
		{
			RaiseEvent(null);
		}
		#endregion
	}
}
