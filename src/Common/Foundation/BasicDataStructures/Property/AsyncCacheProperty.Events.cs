namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    public partial class AsyncCacheProperty<T, R>
    {
        /// <summary>
        /// Connect functor: listens to the cached property while this one has listeners.
        /// </summary>
        private void ConnectToEvents(object o)
        {
            cachedProperty.Changed += PropertyEventHandler;
        }

        /// <summary>
        /// Unconnect functor: stops listening to the cached property.
        /// </summary>
        private void UnConnectFromEvents(object o)
        {
            cachedProperty.Changed -= PropertyEventHandler;
        }
    }
}
