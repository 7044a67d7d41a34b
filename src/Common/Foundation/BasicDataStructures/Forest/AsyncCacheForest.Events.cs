namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  public partial class AsyncCacheForest<T>
  {
    /// <summary>
    /// Subscribes to the source forest, once, so that cached entries are invalidated when it
    /// changes.
    /// </summary>
    private void EnsureEvents()
    {
      lock (this.eventHandler)
      {
        if (this.eventHandlerConnected || this.cachedForest == null)
          return;
        this.cachedForest.Changed += this.eventHandler;
        this.eventHandlerConnected = true;
      }
    }

    /// <summary>
    /// Undoes EnsureEvents; called when nothing is cached any more and on Dispose.
    /// </summary>
    private void RemoveEvents()
    {
      lock (this.eventHandler)
      {
        if (!this.eventHandlerConnected)
          return;
        if (this.cachedForest != null)
          this.cachedForest.Changed -= this.eventHandler;
        this.eventHandlerConnected = false;
      }
    }
  }
}
