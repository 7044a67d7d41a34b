using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
	public partial class CacheSignalChain<T>
	{
		bool m_EventHandlingConnected;

		/// <summary>
		/// Subscribes to the cached chain, once, when something gets cached, so that a change of
		/// the chain empties the cache.
		/// </summary>
		private void EnsureEventHandling()
		{
			lock (lockObject)
			{
				if (m_EventHandlingConnected || m_Cached == null)
				{
					return;
				}
				m_Cached.Changed += m_EventHandler;
				m_EventHandlingConnected = true;
			}
		}

		/// <summary>
		/// Undoes EnsureEventHandling.
		/// </summary>
		private void EnsureNoEventHandling()
		{
			lock (lockObject)
			{
				if (!m_EventHandlingConnected)
				{
					return;
				}
				if (m_Cached != null)
				{
					m_Cached.Changed -= m_EventHandler;
				}
				m_EventHandlingConnected = false;
			}
		}
	}
}
