using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SignalChain;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SeqForest
{
	/// <summary>
	/// This class can combine a number of seq forests changed event args into one seqforest
	/// changed event arg.
	/// And additionally return their number.
	/// 
	/// This class is very usefull within event handlers for seq forest changed events
	/// where many seq forests are used and you want that fire as less events as possible.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SeqForestChangedEventArgsGatherer<T>
	{
		int m_TotalNumberOfGatheredEventArgs;

		int m_NumberOfGatheredEventArgs;

		/// <summary>
		/// A null set means "everything changed"; once null it stays null until Reset.
		/// </summary>
		Set<T> m_ChildrenChanged;

		void Init()
		{
			m_ChildrenChanged = new Set<T>();
		}

		void CombineChangeInfo<R>(IFunction<R,bool> f, ref Set<R> set)
		{
			// Null set already means everything changed, so nothing more can be added.
			if(set == null)
			{
				// if set is flagged to zero all changes have already been registered
				return;
			}
			// A missing function carries no detail, so it is treated as a change of everything.
			if(f == null)
			{
				// if it is not flagged to zero but f is registered all has to be registered
				set = null;
				return;
			}
			// A null result means the function cannot list its changed items, which again counts
			// as everything changed.
			IEnumerable<R> set2 = f.GetRelatedBackward(true);
			if(set2 == null)
			{
				set = null;
				return;
			}
			set.Add(set2);
		}

		/// <summary>
		/// Clears the per-batch count and the changed set but keeps the running total.
		/// </summary>
		public void Reset()
		{
			NumberOfGatheredEventArgs = 0;
			Init();
		}

        public int NumberOfGatheredEventArgs
        {
            get { return m_NumberOfGatheredEventArgs;}
            set{ m_NumberOfGatheredEventArgs =value;}
        }

		/// <summary>
		/// Adds a further signal chain changed event args to this gatherer.
		/// </summary>
		/// <param name="eA">the changed event args to be added to this gatherer</param>
		public void Add(SeqForestChangedEventArgs<T> eA)
		{
			// Only counts the argument; its change details are not merged here.
			m_NumberOfGatheredEventArgs++;
            m_TotalNumberOfGatheredEventArgs++;
        }
		
		/// <summary>
		/// Get the combined seq forest changed event args
		/// </summary>
		public SeqForestChangedEventArgs<T> CombinedSeqEventArgs
		{
			get
			{
                // Reading this property resets the gatherer, so a second read sees an empty batch.
                Reset();
                return null;
			}
		}
	}
}
