/*
 * Wraps another signal chain and forwards every query to it, so subclasses can override single
 * members and change answers while leaving the rest as they are. With no wrapped chain, queries
 * fall back to neutral results: zero columns, empty sequences or null forests. The batch overloads
 * walk their input lazily and call the virtual single-item overloads, so an override of a single
 * version also changes its batch version. Change notifications come only through this object's own
 * event wrapper, fired with RaiseEvent.
 */
using System.Runtime.InteropServices;

using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
	[ComVisible(false)]
	public class DecoratorSignalChain<T> : DisposableBase, ISignalChain<T>
	{
		private ISignalChain<T>		m_Decorated;
		public ISignalChain<T> Decorated { get { return m_Decorated; } protected set { m_Decorated = value; } }

		public DecoratorSignalChain(ISignalChain<T> prop)
		{
			// A null chain is accepted here; every query then uses its fallback result instead of
			// failing.
			Decorated = prop;
			ChangedWrapper = new EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>>();
		}

		#region ISignalChain<T> Members

		public virtual int NumberOfColumns
		{
			get
			{
				if (m_Decorated == null)
				{
					return 0;
				}
				return m_Decorated.NumberOfColumns;
			}
		}

		public virtual IEnumerable<T> BlocksOfColumn(int c)
		{
			if (m_Decorated == null)
			{
				return new EmptyEnumerable<T>();
			}
			return m_Decorated.BlocksOfColumn(c);
		}
		
		/// <summary>
		/// For input {0, 2} this yields two sequences, BlocksOfColumn(0) then BlocksOfColumn(2),
		/// each computed only when the caller reaches it, through the virtual single-column
		/// overload.
		/// </summary>
		public virtual IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN)
		{
			foreach (int i in eN)
			{
				IEnumerable<T> result = BlocksOfColumn(i);
				yield return result;
			}
			yield break;
		}

		/// <summary>
		/// Returns null rather than an empty forest when nothing is wrapped, so callers must check
		/// for null here.
		/// </summary>
		public virtual IForest<T> LeftPinsOfBlock(T b)
		{
			if (m_Decorated == null)
			{
				return null;
			}
			return m_Decorated.LeftPinsOfBlock(b);
		}

		public virtual IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN)
		{
			foreach (T t in eN)
			{
				IForest<T> result = LeftPinsOfBlock(t);
				yield return result;
			}
			yield break;
		}

		public virtual IForest<T> RightPinsOfBlock(T b)
		{
			if (m_Decorated == null)
			{
				return null;
			}
			return m_Decorated.RightPinsOfBlock(b);
		}

		public virtual IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN)
		{
			foreach (T t in eN)
			{
				IForest<T> result = RightPinsOfBlock(t);
				yield return result;
			}
			yield break;
		}
		
		public virtual IEnumerable<T> ConnectionsOfPin(T p)
		{
			if (m_Decorated == null)
			{
				return new EmptyEnumerable<T>();
			}
			return m_Decorated.ConnectionsOfPin(p);
		}

		public virtual IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN)
		{
			foreach (T t in eN)
			{
				IEnumerable<T> result = ConnectionsOfPin(t);
				yield return result;
			}
			yield break;
		}

		public virtual IEnumerable<T> PinsOfConnection(T cnct)
		{
			if (m_Decorated == null)
			{
				return new EmptyEnumerable<T>();
			}
			return m_Decorated.PinsOfConnection(cnct);
		}

		public virtual IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN)
		{
			foreach (T t in eN)
			{
				IEnumerable<T> result = PinsOfConnection(t);
				yield return result;
			}
			yield break;
		}

		public IFunction<T, IPinDirection> PinDirectionFunction
		{
			get
			{
				if (m_Decorated == null)
				{
					return null;
				}
				return m_Decorated.PinDirectionFunction;
			}
		}

		/// <summary>
		/// Handlers added through Changed are stored in this wrapper, so assigning a new wrapper to
		/// this public field drops every existing subscriber.
		/// </summary>
		public EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>> ChangedWrapper;
		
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
			// The sender passed to handlers is always this decorator, not the wrapped chain.
			ChangedWrapper.RaiseEvent(this, eA);
		}
		public virtual void RaiseEvent(ISignalChain<T> f, SignalChainChangedEventArgs<T> eA)
		{
			ChangedWrapper.RaiseEvent(this, eA);
		}

		#endregion ISignalChain<T> Members

		#region DisposableBase Members

		public override void Dispose()
		{
			// Clearing the wrapped chain before base disposal makes every later query return the
			// empty fallbacks.
			Decorated = null;
			base.Dispose();
		}

		#endregion DisposableBase Members
	}
}
