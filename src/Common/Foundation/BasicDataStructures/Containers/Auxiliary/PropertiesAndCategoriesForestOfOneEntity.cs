/*
 * Exposes the property forest of one entity, fetched lazily from the property manager for a view
 * and the entity's types, and marks each property with a substructure name. Public reads take a
 * private lock and first build the substructure caches. These are the set of possible
 * substructures gathered from the entity's types, plus a default chosen through the top-node types
 * or taken from the manager. A property's substructure is looked up only when more than one is
 * possible. The entity's overall marks are collected once by a depth-first walk and kept.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;

   using BasicDataStructureInterfaces;
   using BasicDataStructures;
   using BasicDataStructures.Forest;
   using FundamentalTypes;

   internal sealed partial class PropertiesAndCategoriesForestOfOneEntity<T> :
      BasicForest<IProperty<T, object>>, IMarkedForest<IProperty<T, object>, string>
   {
      private readonly PropertyManager<T> propertyManager;
      private readonly string view;
      /// <summary>
      /// Serialises cache building, so the lazy fields are filled once even when several callers
      /// read at the same time.
      /// </summary>
      private readonly object lockObject;

      /// <summary>
      /// Null until PropertyForestOfEntity first fetches it.
      /// </summary>
      private IForest<IProperty<T, object>> propertyForest;
      private readonly IReadOnlyCollection<object> types;
      /// <summary>
      /// Null until EnsureThatCachesAreInitialized runs; a non-null value means every substructure
      /// cache is ready.
      /// </summary>
      private HashSet<string> possibleSubstructures;
      /// <summary>
      /// Filled on the first Substructures call and returned unchanged afterwards.
      /// </summary>
      private HashSet<string> actualSubstructures;
      private string defaultSubstructure;

      internal PropertiesAndCategoriesForestOfOneEntity(
         PropertyManager<T> propertyManager,
         T entity,
         string view,
         IReadOnlyCollection<object> typesOfTopNode = null)
      {
         this.propertyManager = propertyManager;
         this.Entity = entity;
         this.view = view;
         // ToList materialises the types, so the type functor is evaluated only here.
         this.types = this.propertyManager.TypeFunctor(entity).ToList();

         // Without explicit top-node types, the entity's own types are used to pick the default
         // substructure.
         this.TypesOfTopNode = typesOfTopNode ?? this.types;
         this.lockObject = new object();
         this.ChangedWrapper.SetConnectFunctors(this.ConnectFunctor, this.UnconnectFunctor);
      }

      private void ForestOnChanged(
         IForest<IProperty<T, object>> t1,
         ForestChangedEventArgs<IProperty<T, object>> t2)
      {
         // Forwards inner forest changes with null arguments.
         this.RaiseEvent(null);
      }

      internal T Entity { get; }

      internal IReadOnlyCollection<object> TypesOfTopNode { get; }

      public override IEnumerable<IProperty<T, object>> TopNodes
      {
         get
         {
            lock (this.lockObject)
            {
               this.EnsureThatCachesAreInitialized();

               // The inner enumerable is returned as it is, so iterating it happens after the lock
               // is released.
               return this.PropertyForestOfEntity.TopNodes;
            }
         }
      }

      public override IEnumerable<IProperty<T, object>> Children(IProperty<T, object> t)
      {
         lock (this.lockObject)
         {
            this.EnsureThatCachesAreInitialized();

            return this.PropertyForestOfEntity.Children(t);
         }
      }

      public IEnumerable<string> Marks()
      {
         lock (this.lockObject)
         {
            this.EnsureThatCachesAreInitialized();

            return this.Substructures();
         }
      }

      private HashSet<string> Substructures()
      {
         if (this.actualSubstructures != null)
         {
            return this.actualSubstructures;
         }

         this.actualSubstructures = new HashSet<string>();

         // The default is always in the possible set, so a count of one means the default is the
         // only mark and no walk is needed.
         if (this.possibleSubstructures.Count(s => true) == 1)
         {
            this.actualSubstructures.Add(this.possibleSubstructures.First());
            return this.actualSubstructures;
         }

         // The depth-first walk stops once every possible substructure has been seen. For example,
         // with possible {A, B}, meeting one property in A and then one in B ends the walk.
         foreach (var prop in BasicDataStructures.Enumerable.ForestDepthFirstEnumerable.Create(this.PropertyForestOfEntity, this.PropertyForestOfEntity.TopNodes))
         {
            var s = this.Substructure(prop);
            this.actualSubstructures.Add(s);

            if (this.actualSubstructures.Count == this.possibleSubstructures.Count)
            {
               break;
            }
         }

         return this.actualSubstructures;
      }

      public IEnumerable<string> Marks(IProperty<T, object> element)
      {
         lock (this.lockObject)
         {
            this.EnsureThatCachesAreInitialized();

            return new[] { this.Substructure(element) };
         }
      }

      private string Substructure(IProperty<T, object> property)
      {
         // The entity's types are tried in order, and the first one for which the manager maps the
         // property decides its substructure. When none does, or only the default is possible, the
         // default is returned.
         if (this.possibleSubstructures.Count(s => true) > 1)
         {
            foreach (var type in this.types)
            {
               string substructure;

               if (this.propertyManager.TryGetSubstructure(property, type, out substructure))
               {
                  return substructure;
               }
            }
         }

         return this.defaultSubstructure;
      }

      public bool IsMarked(string mark)
      {
         lock (this.lockObject)
         {
            this.EnsureThatCachesAreInitialized();

            return this.Substructures().Contains(mark);
         }
      }

      public bool IsMarked(IProperty<T, object> element, string mark)
      {
         lock (this.lockObject)
         {
            // A property the manager does not treat as regular counts as carrying every mark, and
            // this answer comes without building the caches.
            if (!this.propertyManager.IsRegularProperty(element))
            {
               return true;
            }

            this.EnsureThatCachesAreInitialized();
            return this.Substructure(element).Equals(mark);
         }
      }

      private void EnsureThatCachesAreInitialized()
      {
         if (this.possibleSubstructures != null)
         {
            return;
         }

         // The default comes from the first entity type for which some top-node type yields a
         // substructure. Later types only add possible substructures.
         this.defaultSubstructure = null;
         this.possibleSubstructures = new HashSet<string>();

         foreach (var type in this.types)
         {
            foreach (var s in this.propertyManager.GetPossibleNonDefaultPropertySubstructures(type))
            {
               this.possibleSubstructures.Add(s);
            }

            if (this.defaultSubstructure == null)
            {
               foreach (var topNodeType in this.TypesOfTopNode)
               {
                  string s;

                  if (!this.propertyManager.TryGetSubstructure(type, topNodeType, out s))
                  {
                     continue;
                  }

                  this.defaultSubstructure = s;
                  break;
               }
            }
         }

         // Falls back to the manager's default when no type pair yields one. Adding the default
         // guarantees the possible set has at least one entry.
         this.defaultSubstructure = this.defaultSubstructure
            ?? this.propertyManager.DefaultSubstructure;

         this.possibleSubstructures.Add(this.defaultSubstructure);
      }

      private IForest<IProperty<T, object>> PropertyForestOfEntity
      {
         get
         {
            if (this.propertyForest == null)
            {
               this.propertyForest =
                  this.propertyManager.GetPropertyForestReduced(this.view, this.Entity, this.types);

               // Once the inner forest exists, ModifyConnection receives HasEventHandlers and
               // UpdateConnection, which runs ConnectFunctor. This getter takes no lock of its own
               // and relies on its callers holding it.
               ChangedWrapper.ModifyConnection(this.HasEventHandlers, this.UpdateConnection);
            }

            return this.propertyForest;
         }
      }

      private void UpdateConnection()
      {
         this.ConnectFunctor(null);
      }

      private bool HasEventHandlers()
      {
         return this.ChangedWrapper.HasEventHandlers;
      }

      public override string ToString()
      {
         var stringBuilder = new StringBuilder();
         stringBuilder.Append("PropertiesAndCategoriesForestOfOneEntity(");
         DebugHelper.AppendDebugInfo(this, stringBuilder, true);
         stringBuilder.Append(")");

         return stringBuilder.ToString();
      }
   }
}
