using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SeqForest
{
	/// <summary>
	/// This seq forest implements all the methods (or decorates)
	/// of some other given seq forest.
	/// But it is also possible to reimplement some
	/// of the methods of this decorator seq forest in order to
	/// restrict or change the behavior in some ways.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DecoratorSeqForest<T> : BasicSeqForest<T>
	{
		ISeqForest<T> decorated;
		
		/// <summary>
		/// Get the underlying seq forest
		/// </summary>
		public ISeqForest<T> Decorated
		{
			get
			{
				return decorated;
			}
		}
		
		/// <summary>
		/// Creates a DecoratorSeqForest
		/// </summary>
		/// <param name="decorated"> the decorated seq forest</param>
		public DecoratorSeqForest(ISeqForest<T> decorated)
		{
			// Takes a counted reference to the decorated forest; Dispose releases it again.
			ReplaceAndReferenceCount(ref this.decorated, decorated);
		}

		#region ISeqForest implementation
		/// <inheritdoc/>
		/// <remarks> This implementation redirects its call to the underlying
		/// seq forest.
		/// </remarks>
		public override IEnumerable<IEnumerable<T>> Children(IEnumerable<IEnumerable<T>> seqs)
		{
			// Unlike the single-sequence overload this has no null check, so it fails after
			// Dispose has cleared decorated.
			return decorated.Children(seqs);
		}
		
		#region ISeqForest implementation

		/// <inheritdoc/>
		/// <remarks> This implementation redirects its call to the underlying
		/// seq forest.
		/// </remarks>
		public override IEnumerable<T> Children(IEnumerable<T> seq)
		{
			// After Dispose, or with a null decorated forest, everything behaves as an empty
			// forest: no children and every sequence a leaf.
			if(decorated==null)
			{
				return new EmptyEnumerable<T>();
			}
            else
			{
				return decorated.Children(seq);
			}
		}
		#endregion

		#region ISeqForest implementation

		/// <inheritdoc/>
		/// <remarks> This implementation redirects its call to the underlying
		/// seq forest.
		/// </remarks>
		public override IEnumerable<bool> IsLeaf(IEnumerable<IEnumerable<T>> seqs)
		{
			if(decorated==null)
			{
				// One true per input sequence keeps the result aligned with seqs; the list is
				// filled eagerly.
				List<bool> results = new List<bool>();
				foreach(IEnumerable<T> seq in seqs)
				{
					results.Add(true);
				}
				return results;
			}
            else
			{
				return decorated.IsLeaf(seqs);
			}
		}
		
		/// <inheritdoc/>
		/// <remarks> This implementation redirects its call to the underlying
		/// seq forest.
		/// </remarks>
		public override bool IsLeaf(IEnumerable<T> seq)
		{
			if(decorated==null)
			{
				return true;
			}
			else
			{
				return decorated.IsLeaf(seq);
			}
		}
		#endregion

		/// <summary>
		/// Releases the decorated seq forest.
		/// </summary>
		public override void Dispose()
		{
			// Releases the counted reference before the base class disposes, leaving decorated
			// null for the null checks above.
			ReplaceAndReferenceCount(ref decorated, null);
			base.Dispose();
		}
		
		/// <summary>
		/// Forwards a change of the decorated forest as a change of this forest, with null args.
		/// </summary>
		void Func(ISeqForest<T> s, SeqForestChangedEventArgs<T> eA)
		{
			RaiseEvent(null);
		}
		#endregion
	}
}
