namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    public partial class CacheForest<T>
    {
        /// <summary>
        /// Subscribes to the cached forest, once, so that cached entries are invalidated when it
        /// changes.
        /// </summary>
        private void EnsureEvents()
        {
            lock (lockObject)
            {
                if (eventHandlerConnected || m_Cached == null)
                {
                    return;
                }
                m_Cached.Changed += eventHandler;
                eventHandlerConnected = true;
            }
        }

        /// <summary>
        /// Undoes EnsureEvents; called when nothing is cached any more and on Dispose.
        /// </summary>
        private void RemoveEvents()
        {
            lock (lockObject)
            {
                if (!eventHandlerConnected)
                {
                    return;
                }
                if (m_Cached != null)
                {
                    m_Cached.Changed -= eventHandler;
                }
                eventHandlerConnected = false;
            }
        }
    }
}
