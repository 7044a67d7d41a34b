/*
 * Presents an entity forest as a forest of the same shape whose elements are per-entity property
 * and category forests. Each element is built on first request and kept in a dictionary keyed by
 * entity, so later enumerations return the same instance. Top nodes are built with null top-node
 * types, and children are built with their parent's types. Any change in the entity forest is
 * re-raised as a single RaiseEvent(null).
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Forest;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
    /// <typeparam name="T">entitiy type</typeparam>
    internal sealed partial class PropertiesAndCategoriesForestOfManyEntities<T> : BasicForest<PropertiesAndCategoriesForestOfOneEntity<T>>
    {
        private readonly PropertyManager<T> propertyManager;
        private readonly string view;
        private readonly IForest<T> entityForest;
        private readonly object lockObject;
        /// <summary>
        /// Cache filled by GetElement; in this class it is read and written only while lockObject
        /// is held.
        /// </summary>
        private readonly Dictionary<T, PropertiesAndCategoriesForestOfOneEntity<T>> propertiesAndCategoriesForestsOfOneEntity;

        internal PropertiesAndCategoriesForestOfManyEntities(PropertyManager<T> propertyManager, string view,
            IForest<T> entityForest)
        {
            this.propertyManager = propertyManager;
            this.view = view;
            this.entityForest = entityForest;
            lockObject = new object();
            propertiesAndCategoriesForestsOfOneEntity =
                new Dictionary<T, PropertiesAndCategoriesForestOfOneEntity<T>>();
            ChangedWrapper.SetConnectFunctors(ConnectFunctor, UnconnectFunctor);
        }

        /// <summary>
        /// Ignores both arguments and signals a general change, since any change to the entity
        /// forest can alter the shape of this one.
        /// </summary>
        private void EntityForestOnChanged(IForest<T> t1, ForestChangedEventArgs<T> t2)
        {
            RaiseEvent(null);
        }

        public override IEnumerable<PropertiesAndCategoriesForestOfOneEntity<T>> TopNodes
        {
            get
            {
                // Because this is an iterator, the lock is taken at the first MoveNext and held
                // until enumeration ends or the enumerator is disposed, covering every GetElement
                // call.
                lock (lockObject)
                {
                    foreach (var t in entityForest.TopNodes)
                    {
                        yield return GetElement(t, null);
                    }
                }
            }
        }

        public override IEnumerable<PropertiesAndCategoriesForestOfOneEntity<T>> Children(
            PropertiesAndCategoriesForestOfOneEntity<T> p)
        {
            lock (lockObject)
            {
                foreach (var t in entityForest.Children(p.Entity))
                {
                    // Passes the parent's TypesOfTopNode, so a child is built with its parent's
                    // top-node types.
                    yield return GetElement(t, p.TypesOfTopNode);
                }
            }
        }

        private PropertiesAndCategoriesForestOfOneEntity<T> GetElement(T entity,
            IReadOnlyCollection<object> typesOfTopNode)
        {
            // An entity already cached returns its existing element whatever typesOfTopNode is
            // passed now, so only the first call's value reaches the constructor.
            if (!propertiesAndCategoriesForestsOfOneEntity.TryGetValue(entity, out var res))
            {
                res = new PropertiesAndCategoriesForestOfOneEntity<T>(propertyManager, entity, view, typesOfTopNode);
                propertiesAndCategoriesForestsOfOneEntity.Add(entity, res);
            }

            return res;
        }
    }
}
