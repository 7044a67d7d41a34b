/*
 * Wraps another ISignalChain and memoizes its answers so that repeated queries are not passed on
 * to it. Each query first looks in its own dictionary while holding only that dictionary's lock.
 * On a miss it takes lockObject, asks the wrapped chain, copies the result into a List or
 * CacheForest, stores the copy and calls EnsureEventHandling. DoHandleEvent takes the same locks
 * in the same order. It bumps the time stamp, empties every dictionary, resets the column count,
 * calls EnsureNoEventHandling and then re-raises the change to this object's own Changed
 * subscribers. Dispose releases the wrapped chain and drops the dictionaries.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
	//--------------------------------------------------------------------------------------------------------//
	// caches the signal chain and checks whether changes had been made.                                      //
	// To be used in extendable thread safe environment where signal chain queries reqiure                    //
	// an ordered list of requests to each block.                                                             //
	// Please avoid signal chain classes implementations that use inheritanc with both SignalChainBase.       //
	// Extensions may break thread safety.										                              //
	// No dynamic thread-safe caching mechanism is provided: this would require lock synchronized storing     //
	// and disposal as well as locking of cache, querying signal chain and storing. But this is nearly        //
	// same as simple locking of signal chain while querying.													  //
	//--------------------------------------------------------------------------------------------------------//
	[ComVisible(false)]
	public partial class CacheSignalChain<T>: DisposableBase, ISignalChain<T>
	{
		/// <summary>
		/// Incremented once for each change handled by DoHandleEvent.
		/// </summary>
		long m_TimeStamp;
		private readonly object lockObject = new object();
		bool eventHandlerConnected = false;
		/// <summary>
		/// The wrapped chain that answers every cache miss; it is held through
		/// ReplaceAndReferenceCount and released the same way in Dispose.
		/// </summary>
		ISignalChain<T> m_Cached;
		/// <summary>
		/// -1 means the count has not been fetched since the last change; any value of 0 or more is
		/// a cached answer.
		/// </summary>
		int m_NumberOfColumns;
		/// <summary>
		/// One cache per query kind, keyed by the query argument. Each dictionary also serves as
		/// the lock for its own reads and writes.
		/// </summary>
		ExtendedDictionary<int, IEnumerable<T>> m_BlocksOfColumn;
		ExtendedDictionary<T, IForest<T>> m_LeftPinsOfBlock;
		ExtendedDictionary<T, IForest<T>> m_RightPinsOfBlock;
		ExtendedDictionary<T, IEnumerable<T>> m_ConnectionsOfPin;
		ExtendedDictionary<T, IEnumerable<T>> m_PinsOfConnection;
		ExtendedDictionary<T, IPinDirection> m_PinDirection;
		VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> m_EventHandler;
		EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>> ChangedWrapper;
		public CacheSignalChain(ISignalChain<T> sC)
		{
			DisposableBase.ReplaceAndReferenceCount<ISignalChain<T>>(ref m_Cached, sC);
			m_BlocksOfColumn = new ExtendedDictionary<int, IEnumerable<T>>();
			m_LeftPinsOfBlock = new ExtendedDictionary<T, IForest<T>>();
			m_RightPinsOfBlock = new ExtendedDictionary<T, IForest<T>>();
			m_ConnectionsOfPin = new ExtendedDictionary<T, IEnumerable<T>>();
			m_PinsOfConnection = new ExtendedDictionary<T, IEnumerable<T>>();
			m_PinDirection = new ExtendedDictionary<T, IPinDirection>();
			m_NumberOfColumns = -1;
			// Binds the static DoHandleEvent to this instance, so the handler knows which cache to
			// clear.
			m_EventHandler = EventHandlerHelper.Create<ISignalChain<T>, SignalChainChangedEventArgs<T>, CacheSignalChain<T>>(DoHandleEvent, this);
			ChangedWrapper = new EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>>();
		}
		void ClearDictionary<T1, R1>(ExtendedDictionary<T1, R1> eD)
		{
			lock (eD)
			{
				eD.Clear();
			}
		}
		private static void DoHandleEvent(ISignalChain<T> sC, SignalChainChangedEventArgs<T> eA, CacheSignalChain<T> thisSC)
		{
			// A miss path holds lockObject from its query to its store, so clearing under the same
			// lock cannot interleave with a store.
			lock (thisSC.lockObject)
			{
				thisSC.m_TimeStamp++;
				// lock all ClearDictionaries
				thisSC.ClearDictionary(thisSC.m_BlocksOfColumn);
				thisSC.ClearDictionary(thisSC.m_ConnectionsOfPin);
				thisSC.ClearDictionary(thisSC.m_LeftPinsOfBlock);
				thisSC.ClearDictionary(thisSC.m_PinDirection);
				thisSC.ClearDictionary(thisSC.m_PinsOfConnection);
				thisSC.ClearDictionary(thisSC.m_RightPinsOfBlock);
				thisSC.m_NumberOfColumns = -1;
				// After a change the next miss calls EnsureEventHandling again.
				thisSC.EnsureNoEventHandling();
			}
			// Raised after lockObject is released, so subscribers run without holding it and find
			// the caches empty.
			thisSC.RaiseEvent(eA);
		}

		private IForest<T> WrapForest(IForest<T> f)
		{
			// Right pin and left pin results are stored wrapped in a CacheForest rather than as
			// the wrapped chain's forest.
			return new CacheForest<T>(f);
		}
		private IEnumerable<T> WrapEnumerable(IEnumerable<T> eN)
		{
			// Materializes the sequence once, so later enumerations of the cached copy never reach
			// the wrapped chain.
			return new List<T>(eN);
		}

		private IPinDirection PinDirection(T p)
		{
			lock (m_PinDirection)
			{
				// The lookup and the fill use separate locks, with no recheck in between. Two
				// threads missing on the same key both query the wrapped chain, and the later
				// write replaces the earlier.
				if (m_PinDirection.ContainsKey(p))
					return m_PinDirection[p];
			}
			lock (lockObject)
			{
				IPinDirection pD = m_Cached.PinDirectionFunction.Apply(p);
				lock (m_PinDirection)
				{
					m_PinDirection[p] = pD;
				}
				EnsureEventHandling();
				return pD;
			}
		}
		#region SignalChainBase implementation
		public int NumberOfColumns
		{
			get
			{
				// Reads the field once, so the test and the return use the same value even if
				// DoHandleEvent resets it meanwhile. For example, a cached 4 is returned without
				// locking, while -1 forces a fetch.
				int c = m_NumberOfColumns;
				if (c >= 0)
					return c;
				lock (lockObject)
				{
					c = m_Cached.NumberOfColumns;
					m_NumberOfColumns = c;
					EnsureEventHandling();
					return c;
				}
			}
		}
		public IEnumerable<T> BlocksOfColumn(int c)
		{
			lock (m_BlocksOfColumn)
			{
				if (m_BlocksOfColumn.ContainsKey(c))
					return m_BlocksOfColumn[c];
			}
			lock (lockObject)
			{
				IEnumerable<T> eN = WrapEnumerable(m_Cached.BlocksOfColumn(c));
				lock (m_BlocksOfColumn)
				{
					m_BlocksOfColumn[c] = eN;
				}
				EnsureEventHandling();
				return eN;
			}
		}
		/// <summary>
		/// Lazy: each column is looked up only when the outer sequence reaches it, so results can
		/// straddle a change event.
		/// </summary>
		public IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN)
		{
			foreach (int c in eN)
				yield return BlocksOfColumn(c);
		}
		public IForest<T> LeftPinsOfBlock(T b)
		{
			lock (m_LeftPinsOfBlock)
			{
				if (m_LeftPinsOfBlock.ContainsKey(b))
					return m_LeftPinsOfBlock[b];
			}
			lock (lockObject)
			{
				// The query and the wrapping both run under lockObject, so DoHandleEvent cannot
				// clear the caches between them.
				IForest<T> f = m_Cached.LeftPinsOfBlock(b);
				f = WrapForest(f);
				lock (m_LeftPinsOfBlock)
				{
					m_LeftPinsOfBlock[b] = f;
				}
				EnsureEventHandling();
				return f;
			}
		}
		public IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN)
		{
			foreach (T b in eN)
				yield return LeftPinsOfBlock(b);
		}
		public IForest<T> RightPinsOfBlock(T b)
		{
			lock (m_RightPinsOfBlock)
			{
				if (m_RightPinsOfBlock.ContainsKey(b))
					return m_RightPinsOfBlock[b];
			}
			lock (lockObject)
			{
				IForest<T> f = m_Cached.RightPinsOfBlock(b);
				f = WrapForest(f);
				lock (m_RightPinsOfBlock)
				{
					m_RightPinsOfBlock[b] = f;
				}
				EnsureEventHandling();
				return f;
			}
		}
		public IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN)
		{
			foreach (T b in eN)
				yield return RightPinsOfBlock(b);
		}
		public IEnumerable<T> ConnectionsOfPin(T p)
		{
			lock (m_ConnectionsOfPin)
			{
				if (m_ConnectionsOfPin.ContainsKey(p))
					return m_ConnectionsOfPin[p];
			}
			lock (lockObject)
			{
				IEnumerable<T> eN = WrapEnumerable(m_Cached.ConnectionsOfPin(p));
				lock (m_ConnectionsOfPin)
				{
					m_ConnectionsOfPin[p] = eN;
				}
				EnsureEventHandling();
				return eN;
			}
		}
		public IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN)
		{
			foreach (T p in eN)
				yield return ConnectionsOfPin(p);
		}
		public IEnumerable<T> PinsOfConnection(T cnct)
		{
			lock (m_PinsOfConnection)
			{
				if (m_PinsOfConnection.ContainsKey(cnct))
					return m_PinsOfConnection[cnct];
			}
			lock (lockObject)
			{
				IEnumerable<T> eN = WrapEnumerable(m_Cached.PinsOfConnection(cnct));
				lock (m_PinsOfConnection)
				{
					m_PinsOfConnection[cnct] = eN;
				}
				EnsureEventHandling();
				return eN;
			}
		}
		public IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN)
		{
			foreach (T cnct in eN)
				yield return PinsOfConnection(cnct);
		}
		public IFunction<T, IPinDirection> PinDirectionFunction
		{
			get
			{
				// Checks the wrapped chain on every get and returns null if it has no direction
				// function. Otherwise each get returns a new SimpleFunction over PinDirection, so
				// direction lookups go through this cache.
				if (m_Cached.PinDirectionFunction == null)
					return null;
				return new SimpleFunction<T, IPinDirection>(PinDirection);
			}
		}
		#endregion
		private void EventHandler(ISignalChain<T> sender, SignalChainChangedEventArgs<T> eA)
		{
			RaiseEvent(eA);
		}

		public virtual event VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> Changed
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

		public virtual void RaiseEvent(SignalChainChangedEventArgs<T> eA)
		{
			ChangedWrapper.RaiseEvent(this, eA);
		}
		/// <summary>
		/// The sender argument f is ignored; subscribers always see this cache as the sender.
		/// </summary>
		public virtual void RaiseEvent(ISignalChain<T> f, SignalChainChangedEventArgs<T> eA)
		{
			ChangedWrapper.RaiseEvent(this, eA);
		}

		public override void Dispose()
		{
			lock (lockObject)
			{
				// release the WrapperFunction.
				EnsureNoEventHandling();
				// Done under lockObject, so no miss path is mid-query while the wrapped chain is
				// released.
				DisposableBase.ReplaceAndReferenceCount<ISignalChain<T>>(ref m_Cached, null);
				m_BlocksOfColumn = null;
				m_ConnectionsOfPin = null;
				m_LeftPinsOfBlock = null;
				m_PinDirection = null;
				m_PinsOfConnection = null;
				m_RightPinsOfBlock = null;
			}
			// Called after lockObject is released.
			base.Dispose();
		}
	}
}
