using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    public partial class CombinatorialForestsForest<TSource, TWrapper>
    {
        /// <summary>
        /// Listens to the source forest of every wrapped top node while this forest has listeners.
        /// </summary>
        private void ConnectToEvents(object o)
        {
            foreach (TWrapper wrapper in topNodes)
            {
                if (wrapper.ParentForest != null)
                {
                    wrapper.ParentForest.Changed += SourceForestEventHandler;
                }
            }
        }

        private void UnConnectFromEvents(object o)
        {
            foreach (TWrapper wrapper in topNodes)
            {
                if (wrapper.ParentForest != null)
                {
                    wrapper.ParentForest.Changed -= SourceForestEventHandler;
                }
            }
        }

        /// <summary>
        /// The source nodes are wrapped here, so a source change is reported as a change of the
        /// whole forest.
        /// </summary>
        private void SourceForestEventHandler(IForest<TSource> f, ForestChangedEventArgs<TSource> eA)
        {
            RaiseEvent(null);
        }
    }
}
