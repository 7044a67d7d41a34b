/*
 * Presents a source forest, filtered through an optional boolean property, as a flattened forest.
 * Replacing the forest or the filter follows the same order under the lock: detach the Changed
 * handlers, swap the reference-counted field, attach to the new objects, then clear the cache. One
 * change event with null arguments is raised after the lock is released. The connect functors
 * subscribe to whichever of the two fields is non-null at that moment, so a single wrapper covers
 * both sources.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	public partial class FlattenedForest<T>
	{
		/// <summary>
		/// The flattened forest. Setting it moves the Changed subscription to the new forest.
		/// </summary>
		public IForest<T> Forest
		{
			get
			{
				return m_Forest;
			}
			set
			{
				lock (lockObject)
				{
					// The functors are registered before Disconnect so that the wrapper
					// unsubscribes from the old forest and filter, which are still in the fields
					// at this point.
					ChangedWrapper.SetConnectFunctors(ConnectToEvents, UnConnectFromEvents);
					ChangedWrapper.Disconnect();

					// Once the old forest's handler is detached, it is released and the new one is
					// referenced.
					DisposableBase.ReplaceAndReferenceCount(ref m_Forest, value);

					ChangedWrapper.EnsureConnected();
					m_Cache?.Clear();
				}

				// Raised outside the lock, so handlers that read this forest cannot block on
				// lockObject.
				RaiseEvent(null);
			}
		}

		/// <summary>
		/// Sets a new filter property; its changes are reported as changes of this forest.
		/// </summary>
		public void SetFilter(IProperty<T, bool> filter)
		{
			lock (lockObject)
			{
				SetFilterInternal(filter == null ? null : filter.GetterFunction);

				SetFilterIntern(filter);
			}

			RaiseEvent(null);
		}

		/// <summary>
		/// Performs the same detach, swap, reattach and cache-clear sequence as the Forest setter,
		/// here for the filter property.
		/// </summary>
		void SetFilterIntern(IProperty<T, bool> filter)
		{
			ChangedWrapper.SetConnectFunctors(ConnectToEvents, UnConnectFromEvents);
			ChangedWrapper.Disconnect();

			DisposableBase.ReplaceAndReferenceCount(ref m_Filter, filter);

			ChangedWrapper.EnsureConnected();
			m_Cache?.Clear();
		}

		void ConnectToEvents(object o)
		{
			if (m_Forest != null)
			{
				m_Forest.Changed += ForestEventHandler;
			}
			if (m_Filter != null)
			{
				m_Filter.Changed += PropertyEventHandler;
			}
		}

		void UnConnectFromEvents(object o)
		{
			if (m_Forest != null)
			{
				m_Forest.Changed -= ForestEventHandler;
			}
			if (m_Filter != null)
			{
				m_Filter.Changed -= PropertyEventHandler;
			}
		}
	}
}
