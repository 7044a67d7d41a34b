using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    public partial class CacheProperty<T, R>
    {
        /// <summary>
        /// Subscribes to the cached property and to IsRelevant, once, so that stored entries are
        /// invalidated when their source changes.
        /// </summary>
        private void EnsureEventsConnected()
        {
            if (m_EventsConnected)
            {
                return;
            }

            if (m_Cached != null)
            {
                m_Cached.Changed += m_EventHandler;
            }

            if (isRelevant != null)
            {
                isRelevant.Changed += isRelevantEventHandler;
            }

            m_EventsConnected = true;
        }

        /// <summary>
        /// Undoes EnsureEventsConnected; called when nothing is cached any more.
        /// </summary>
        private void EnsureEventsDisconnected()
        {
            if (!m_EventsConnected)
            {
                return;
            }

            if (m_Cached != null)
            {
                m_Cached.Changed -= m_EventHandler;
            }

            if (isRelevant != null)
            {
                isRelevant.Changed -= isRelevantEventHandler;
            }

            m_EventsConnected = false;
        }
    }
}
