/*
 * Presents a filtered view of a many-entity properties forest: it yields only entities whose
 * per-entity forest is marked with the given substructure. Each entity comes paired with a
 * per-entity forest built for that substructure. Filtering goes through an inherit-property built
 * on an in-substructure test. The source forest's Changed event is attached and detached through
 * connect and unconnect functors registered with ChangedWrapper, and each source change is
 * re-raised as a change of this forest.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
   using System.Collections;
   using System.Collections.Generic;

   using BasicDataStructureInterfaces;
   using BasicDataStructures;
   using BasicDataStructures.Forest;
   using BasicDataStructures.Property;
   using FundamentalTypes;

   /// <summary>
   /// A <see cref="PropertiesAndCategoriesForestOfManyEntitiesAndTab{T}"/> contains the same or less entities
   /// than the <see cref="PropertiesAndCategoriesForestOfManyEntities{T}"/> that was used to create this forest.
   /// </summary>
   /// <typeparam name="T">The type of the entities associated to the properties</typeparam>
   internal sealed class PropertiesAndCategoriesForestOfManyEntitiesAndTab<T> :
      BasicForest<Pair<T, IForest<IProperty<T, object>>>>
   {
      private readonly PropertyManager<T> propertyManager;
      private readonly PropertiesAndCategoriesForestOfManyEntities<T> propertiesAndCategoriesForestOfManyEntities;
      private readonly string substructure;
      private readonly IProperty<PropertiesAndCategoriesForestOfOneEntity<T>, bool> filterProperty;

      internal PropertiesAndCategoriesForestOfManyEntitiesAndTab(
         PropertyManager<T> propertyManager,
         PropertiesAndCategoriesForestOfManyEntities<T> propertiesAndCategoriesForestOfManyEntities,
         string substructure)
      {
         this.propertyManager = propertyManager;
         this.propertiesAndCategoriesForestOfManyEntities = propertiesAndCategoriesForestOfManyEntities;

         this.substructure = substructure;

         // The in-substructure test returns a Bool3 and is wrapped in an InheritProperty over the
         // source forest. Each of the three conversion lambdas reads b.IsTrue, so an entity passes
         // the filter only when that value is true.
         var inSubstructureProperty = new SimpleProperty<PropertiesAndCategoriesForestOfOneEntity<T>, Bool3>();
         inSubstructureProperty.SetGetterFunction(this.IsInSubstructure);
         this.filterProperty = new InheritProperty<PropertiesAndCategoriesForestOfOneEntity<T>, Bool3, bool>(
            inSubstructureProperty,
            (prop1, b) => b.IsTrue,
            this.propertiesAndCategoriesForestOfManyEntities,
            (prop1, b) => b.IsTrue,
            (prop1, b) => b.IsTrue,
            null);

         // Subscribing to the source forest happens only when ChangedWrapper invokes these
         // functors, not in the constructor itself.
         this.ChangedWrapper.SetConnectFunctors(this.ConnectFunctor, this.UnconnectFunctor);
      }

      private void ConnectFunctor(object o)
      {
         this.propertiesAndCategoriesForestOfManyEntities.Changed += this.PropertiesAndCategoriesForestOfManyEntitiesOnChanged;
      }

      private void UnconnectFunctor(object o)
      {
         this.propertiesAndCategoriesForestOfManyEntities.Changed -= this.PropertiesAndCategoriesForestOfManyEntitiesOnChanged;
      }

      /// <summary>
      /// Every source change is forwarded with null arguments whatever its details, so listeners
      /// must re-read TopNodes and Children rather than rely on event contents.
      /// </summary>
      private void PropertiesAndCategoriesForestOfManyEntitiesOnChanged(
         IForest<PropertiesAndCategoriesForestOfOneEntity<T>> t1,
         ForestChangedEventArgs<PropertiesAndCategoriesForestOfOneEntity<T>> t2)
      {
         this.RaiseEvent(null);
      }

      /// <summary>
      /// An entity belongs to the substructure when the marks of its forest include the name given
      /// to the constructor.
      /// </summary>
      private Bool3 IsInSubstructure(PropertiesAndCategoriesForestOfOneEntity<T> propertiesAndCategoriesForest)
      {
         return new Bool3(propertiesAndCategoriesForest.IsMarked(this.substructure));
      }

      /// <summary>
      /// Each enumeration creates new per-entity-and-tab forests, so pairs from separate
      /// enumerations are distinct objects.
      /// </summary>
      public override IEnumerable<Pair<T, IForest<IProperty<T, object>>>> TopNodes
      {
         get
         {
            foreach (var tuple in this.propertiesAndCategoriesForestOfManyEntities.TopNodes)
            {
               if (!filterProperty.GetterFunction.Apply(tuple))
               {
                  continue;
               }

               yield return
                  FTuple.Get<T, IForest<IProperty<T, object>>>(
                     tuple.Entity,
                     new PropertiesAndCategoriesForestOfOneEntityAndTab<T>(this.propertyManager, tuple, this.substructure));
            }
         }
      }

      public override IEnumerable<Pair<T, IForest<IProperty<T, object>>>> Children(Pair<T, IForest<IProperty<T, object>>> p)
      {
         // The pair must come from TopNodes or Children of this forest, otherwise the cast throws
         // InvalidCastException. Its unfiltered forest is the node key expected by the source
         // forest.
         var forest = (PropertiesAndCategoriesForestOfOneEntityAndTab<T>)p.Second;
         var forestUnfiltered = forest.Unfiltered;

         foreach (var tuple in this.propertiesAndCategoriesForestOfManyEntities.Children(forestUnfiltered))
         {
            if (!filterProperty.GetterFunction.Apply(tuple))
            {
               continue;
            }

            yield return
               FTuple.Get<T, IForest<IProperty<T, object>>>(
                  tuple.Entity,
                  new PropertiesAndCategoriesForestOfOneEntityAndTab<T>(this.propertyManager, tuple, this.substructure));
         }
      }
   }
}
