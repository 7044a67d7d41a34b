namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
   internal sealed partial class PropertiesAndCategoriesForestOfOneEntity<T>
   {
      /// <summary>
      /// Listens to the property forest of the entity once it exists; called again by
      /// UpdateConnection when the forest is created after handlers were attached.
      /// </summary>
      private void ConnectFunctor(object o)
      {
         var forest = this.propertyForest;
         if (forest != null)
         {
            forest.Changed -= this.ForestOnChanged;
            forest.Changed += this.ForestOnChanged;
         }
      }

      private void UnconnectFunctor(object o)
      {
         var forest = this.propertyForest;
         if (forest != null)
         {
            forest.Changed -= this.ForestOnChanged;
         }
      }
   }
}
