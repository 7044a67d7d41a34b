/*
 * Presents a filtered view of one entity's property-and-category forest, keeping only the nodes
 * accepted by a filter built from tab membership. TopNodes and Children walk the wrapped forest
 * and yield each node for which filterProperty's getter returns true. Filtering is lazy, so every
 * enumeration re-evaluates the filter against the wrapped forest's current state. Change
 * notifications from the wrapped forest are forwarded through ChangedWrapper as this forest's own
 * event.
 */
using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Forest;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary
{
    internal sealed class PropertiesAndCategoriesForestOfOneEntityAndTab<T> : BasicForest<IProperty<T, object>>
    {
        #region fields

        private readonly PropertyManager<T> propertyManager;
        private readonly PropertiesAndCategoriesForestOfOneEntity<T> propertiesAndCategoriesForestOfOneEntity;
        /// <summary>
        /// Tab name that IsInSubstructure passes to IsMarked to decide membership.
        /// </summary>
        private readonly string substructure;

        /// <summary>
        /// Final yes/no test applied to every node that TopNodes or Children yields.
        /// </summary>
        private readonly IProperty<IProperty<T, object>, Boolean> filterProperty;

        #endregion fields

        #region constructor

        internal PropertiesAndCategoriesForestOfOneEntityAndTab(PropertyManager<T> propertyManager, PropertiesAndCategoriesForestOfOneEntity<T> propertiesAndCategoriesForestOfOneEntity, string substructure)
        {
            this.propertyManager = propertyManager;
            this.propertiesAndCategoriesForestOfOneEntity = propertiesAndCategoriesForestOfOneEntity;
            this.substructure = substructure;

            // Raw tab test that can answer true, false or Unknown; the Unknown case is settled by
            // the combining property below.
            SimpleProperty<IProperty<T, object>, Bool3> filterByTabStructureProperty = new SimpleProperty<IProperty<T, object>, Bool3>();
            filterByTabStructureProperty.SetGetterFunction(new Functor<IProperty<T, object>, Bool3>(IsInSubstructure));

            // Merges the tab test with the unfiltered forest, mapping each Bool3 result to a
            // Boolean through IsTrue, so only definite true results pass.
            SimpleProperty<IProperty<T, object>, Boolean> combined =
                new InheritProperty<IProperty<T, object>, Bool3, Boolean>
                (filterByTabStructureProperty,
                new Functor<IProperty<T, object>, Bool3, Boolean>(
                    (prop, a) => a.IsTrue 
                ),
                propertiesAndCategoriesForestOfOneEntity,
                new Functor<IProperty<T, object>, Bool3, Boolean>(
                    (prop, b) => b.IsTrue
                ),
                new Functor<IProperty<T, object>, Bool3, Boolean>(
                    (prop, b) => b.IsTrue
                ),
                null);

            filterProperty = combined;

            // The connect and unconnect functors add and remove this object's handler on the
            // wrapped forest's Changed event.
            ChangedWrapper.SetConnectFunctors(
                new VoidFunctor<object>(ConnectFunctor),
                new VoidFunctor<object>(UnconnectFunctor)
            );
        }

        #endregion constructor

        #region methods

        private void ConnectFunctor(object o)
        {
            propertiesAndCategoriesForestOfOneEntity.Changed += new VoidFunctor<IForest<IProperty<T, object>>, ForestChangedEventArgs<IProperty<T, object>>>(PropertiesAndCategoriesForestOfOneEntityOnChanged);
        }

        private void UnconnectFunctor(object o)
        {
            propertiesAndCategoriesForestOfOneEntity.Changed -= new VoidFunctor<IForest<IProperty<T, object>>, ForestChangedEventArgs<IProperty<T, object>>>(PropertiesAndCategoriesForestOfOneEntityOnChanged);
        }

        /// <summary>
        /// Ignores the details of the wrapped change and raises a general event with null
        /// arguments.
        /// </summary>
        private void PropertiesAndCategoriesForestOfOneEntityOnChanged(IForest<IProperty<T, object>> t1, ForestChangedEventArgs<IProperty<T, object>> t2)
        {
            RaiseEvent(null);
        }

        /// <summary>
        /// Only regular properties get a definite answer from the tab marking; any other node, such
        /// as a category, returns Unknown.
        /// </summary>
        private Bool3 IsInSubstructure(IProperty<T, object> property)
        {
            if (propertyManager.IsRegularProperty(property))
                return new Bool3(propertiesAndCategoriesForestOfOneEntity.IsMarked(property, substructure));
            else
                return Bool3.Unknown;
        }

        #endregion methods

        #region properties

        /// <summary>
        /// The wrapped forest itself, with no tab filtering.
        /// </summary>
        internal PropertiesAndCategoriesForestOfOneEntity<T> Unfiltered { get { return propertiesAndCategoriesForestOfOneEntity; } }

        /// <summary>
        /// Yields only those top nodes of the wrapped forest that pass the filter.
        /// </summary>
        public override IEnumerable<IProperty<T, object>> TopNodes
        {
            get
            {
                foreach (IProperty<T, object> property in propertiesAndCategoriesForestOfOneEntity.TopNodes)
                    if(filterProperty.GetterFunction.Apply(property))
                        yield return property;
            }
        }

        /// <summary>
        /// Asks the wrapped forest for t's children and yields the ones that pass the filter.
        /// </summary>
        public override IEnumerable<IProperty<T, object>> Children(IProperty<T, object> t)
        {
            foreach (IProperty<T, object> property in propertiesAndCategoriesForestOfOneEntity.Children(t))
                if(filterProperty.GetterFunction.Apply(property))
                    yield return property;
        }

        #endregion properties

    }
}
