using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    public partial class TranslatedSet<T, R>
    {
        /// <summary>
        /// Listens to the base read set while this set has listeners.
        /// </summary>
        private void ConnectFunctor(object o)
        {
            if (baseReadSet != null)
            {
                baseReadSet.Changed += BaseReadSetEventHandler;
            }
        }

        private void UnconnectFunctor(object o)
        {
            if (baseReadSet != null)
            {
                baseReadSet.Changed -= BaseReadSetEventHandler;
            }
        }
    }
}
