namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
    internal sealed partial class PropertiesAndCategoriesForestOfManyEntities<T>
    {
        /// <summary>
        /// Listens to the entity forest while this forest has handlers.
        /// </summary>
        private void ConnectFunctor(object o)
        {
            entityForest.Changed += EntityForestOnChanged;
        }

        private void UnconnectFunctor(object o)
        {
            entityForest.Changed -= EntityForestOnChanged;
        }
    }
}
