namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    public sealed partial class AsyncCacheStalePreliminaryForest<TSource>
    {
        /// <summary>
        /// Subscribes to the source forest, once, so that cached entries are marked dirty when it
        /// changes.
        /// </summary>
        private void EnsureEvents()
        {
            lock (this.invalidateCacheHandler)
            {
                if (this.invalidateCacheHandlerConnected || this.forest == null)
                {
                    return;
                }
                this.forest.Changed += this.invalidateCacheHandler;
                this.invalidateCacheHandlerConnected = true;
            }
        }

        /// <summary>
        /// Undoes EnsureEvents; called when nothing is cached any more.
        /// </summary>
        private void RemoveEvents()
        {
            lock (this.invalidateCacheHandler)
            {
                if (!this.invalidateCacheHandlerConnected)
                {
                    return;
                }
                if (this.forest != null)
                {
                    this.forest.Changed -= this.invalidateCacheHandler;
                }
                this.invalidateCacheHandlerConnected = false;
            }
        }
    }
}
