using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers.Auxiliary;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// Manages the properties associated with types and categories.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PropertyManager<T> : PropertyManagerBase, IFunctor<string, T, IForest<IProperty<T, object>>>
    {
        /// <summary>
        /// Contains a string that identifies the AdditionalInformation that is used to associate numbers
        /// with properties and categories.
        /// </summary>
        public static readonly string OrderNumberAdditionalInformationName = "OrderNumber";

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// Only one real view can be active at a time. As a special case we can use the view
        /// AllViews that stores all possible associations between a type and its properties.
        /// </summary>
        public static readonly string AllViewsViewName = "All";

        /// <summary>
        /// Functor for calculating the type of an object which is manages by *this.
        /// </summary>
        private Functor<T, IEnumerable<object>> m_TypeFunctor;

        /// <summary>
        /// Functor for calculating the type of an object which is manages by *this.
        /// </summary>
        public Functor<T, IEnumerable<object>> TypeFunctor
        {
            get { return m_TypeFunctor; }
            set { m_TypeFunctor = value; }
        }

        /// <summary>
        /// The type equality comparer that determines when specified types are considered equal object in
        /// this instance.
        /// </summary>
        private IEqualityComparer<object> m_TypeEqualityComparer;

        #region Category Management

        #region Addition of a category

        /// <summary>
        /// Representation of the categories as properties.
        /// </summary>
        private ExtendedDictionaryInjective<string, IProperty<T, object>> m_CategoryRepresentation;

        /// <summary>
        /// Represents the forest structure of the categories which is defined by their strings.
        /// </summary>
        private ExtendedDictionaryBiDir<string, string> m_ParentCategory = new ExtendedDictionaryBiDir<string, string>();

        /// <summary>
        /// Adds a category whose location in the categories forest is initially at the root node.
        /// This represents the ability to add an additional category later for example with AddSubCategory.
        /// The methods Add(IProperty, string) or Add(IProperty, IProperty), Add(IProperty, string, object),
        /// Add(IProperty, IProperty, object) or Replace(IProperty, IProperty) will implicitly add the necessary
        /// categories if they are not added until that point in time.
        /// </summary>
        /// <param name="category">The category that will be added.</param>
        public void AddCategory(string category)
        {
            AddCategory(category, false);
        }

        /// <summary>
        /// Adds a category whose location in the categories forest is initially at the root node.
        /// This represents the ability to add an additional category later for example with AddSubCategory.
        /// The methods Add(IProperty, string) or Add(IProperty, IProperty), Add(IProperty, string, object),
        /// Add(IProperty, IProperty, object) or Replace(IProperty, IProperty) will implicitly add the necessary
        /// * categories if they are not added until that point in time.
        /// </summary>
        /// <param name="category">The category that will be added.</param>
        /// <param name="allowOverwrite">Determines whether an already existing category association can be overwriten silently.</param>
        public void AddCategory(string category, bool allowOverwrite)
        {
            AddSubCategory(category, "", allowOverwrite);
        }

        #endregion

        #region Addition of a sub category

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        public VoidFunctor<string, string, string> ReportSubCategoryChangeFunctor { get; set; }

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        /// <param name="subCategory">Child category.</param>
        /// <param name="parentCategory">Name fo the new parent category.</param>
        public void AddSubCategory(string subCategory, string parentCategory)
        {
            AddSubCategory(subCategory, parentCategory, false);
        }

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        /// <param name="subCategory">Child category.</param>
        /// <param name="parentCategory">Name fo the new parent category.</param>
        /// <param name="allowOverwrite">Determines whether an already existing category assocication can be overwriten silently.</param>
        public void AddSubCategory(string subCategory, string parentCategory, bool allowOverwrite)
        {
            // The change is reported only when the sub-category already had a parent. The
            // allowOverwrite flag is not used.
            if (m_ParentCategory.ContainsKey(subCategory))
            {
                string oldParentCategory = m_ParentCategory[subCategory];
                if (ReportSubCategoryChangeFunctor != null)
                {
                    ReportSubCategoryChangeFunctor(subCategory, oldParentCategory, parentCategory);
                }
            }
            m_ParentCategory[subCategory] = parentCategory;
        }
        #endregion

        #region Addition of a property to a category

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        public VoidFunctor<IProperty<T, object>, string, string> ReportPropertyCategoryChangeFunctor { get; set; }

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// This invokes ReportPropertyCategoryChange.
        /// </summary>
        /// <param name="prop">Property.</param>
        /// <param name="category">Name of the category to which *prop should be added.</param>
        public void SetPropertyCategory(IProperty<T, object> prop, string category)
        {
            // The change is reported before the new category is stored, and only for a property
            // that already had a category.
            if (m_PropertyCategory.ContainsKey(prop))
            {
                string oldCategory = m_PropertyCategory[prop];
                if (ReportPropertyCategoryChangeFunctor != null)
                {
                    ReportPropertyCategoryChangeFunctor(prop, oldCategory, category);
                }
            }
            m_PropertyCategory[prop] = category;
        }

        /// <summary>
        /// Represents the assignment of properties to (leave) categories.
        /// </summary>
        private ExtendedDictionaryBiDir<IProperty<T, object>, string> m_PropertyCategory = new ExtendedDictionaryBiDir<IProperty<T, object>, string>();

        /// <summary>
        /// Maps an original property to the proxy properties that were created for specific types.
        /// </summary>
        private readonly ExtendedDictionary<IProperty<T, object>, ExtendedDictionary<object, IProperty<T, object>>> m_MovedPropertySourceTypes;

        /// <summary>
        /// Maps a prop (that actually belongs to the propertyDefinitionType) to a copy of prop that will be associated to the providedType.
        /// </summary>
        private readonly IDictionary<IProperty<T, object>, object> m_MovedPropertyDestinationType = new Dictionary<IProperty<T, object>, object>();

        /// <summary>
        /// Maps a proxy property back to its original property.
        /// </summary>
        private readonly IDictionary<IProperty<T, object>, IProperty<T, object>> m_MovedPropertyOriginal = new Dictionary<IProperty<T, object>, IProperty<T, object>>();

        /// <summary>
        /// Moves prop to category (see SetPropertyCategory) BUT only for Type type and no other type.
        /// Returns a proxy for prop that should be used for the remaining calls.
        /// This invokes ReportPropertyCategoryChange with first proxy.
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="category"></param>
        /// <param name="type"></param>
        public IProperty<T, object> SetPropertyCategoryForType(IProperty<T, object> property, string category, object type)
        {
            // A fresh proxy is created on every call, even when this type already has one; the old
            // proxy stays in the lookup maps but is no longer reachable through typesDictionary.
            var prop = SimpleProperty<T, object>.CreateWithDictionary(property);
            // Indexing the source-type map creates and caches an empty inner dictionary for a
            // property that has never been moved. After that, IsMovedPropertyAcceptedForType
            // treats the property as an original.
            var typesDictionary = m_MovedPropertySourceTypes[property];

            IProperty<T, object> oldProp;
            if (typesDictionary.TryGetValue(type, out oldProp))
            {
                string oldCategory = m_PropertyCategory[oldProp];
                if (ReportPropertyCategoryChangeFunctor != null)
                {
                    // The change is reported with the original property, not the proxy, together
                    // with the category of the previous proxy.
                    ReportPropertyCategoryChangeFunctor(property, oldCategory, category);
                }
            }

            // These four maps together tie the proxy to its original and to its single destination
            // type. IsMovedPropertyAcceptedForType relies on this: the original is hidden for that
            // type, and the proxy is shown only for it.
            typesDictionary[type] = prop;
            m_PropertyCategory[prop] = category;
            m_MovedPropertyDestinationType[prop] = type;
            m_MovedPropertyOriginal[prop] = property;
            return prop;
        }

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        /// <param name="prop">Set as category to the root category.</param>
        public void SetTopProperty(IProperty<T, object> prop)
        {
            SetPropertyCategory(prop, "");
        }
        #endregion

        #region Addition of properties to compound properties

        /// <summary>
        /// Represents the dependencies wrt. to compund properties.
        /// </summary>
        private ExtendedDictionaryBiDir<IProperty<T, object>, IProperty<T, object>> m_CompoundProperty = new ExtendedDictionaryBiDir<IProperty<T, object>, IProperty<T, object>>();

        /// <summary>
        /// Defines a property as compound property. If a property is a compound property
        /// all its defined sub properties constitute a join of properties e.g.
        /// SetCompoundProperty(prop1, prop0); SetCompoundProperty(prop2, prop0);
        /// results in the sub properties prop1 and prop2 of prop0. The values of the
        /// compound property are the joined values of its sub properties.
        /// SetCompoundProperty only assigns simpleProp to partions specified via compoundProp
        /// but does not create entries in the forest.
        /// </summary>
        /// <param name="simpleProp">Property to be added to compoundProp.</param>
        /// <param name="compoundProp">Compound property in which simpleProp will be included.</param>
        public void SetCompoundProperty(IProperty<T, object> simpleProp, IProperty<T, object> compoundProp)
        {
            m_CompoundProperty[simpleProp] = compoundProp;
        }
        #endregion

        #region Management of types and their order

        /// <summary>
        /// Association between types and super types.
        /// </summary>
        private ExtendedDictionary<object, Set<object>> m_SuperTypes;

        /// <summary>
        /// Represents the association between types (and views) with properties.
        /// [ view ][ type ] = properties.
        /// </summary>
        private ExtendedDictionary<string, ExtendedDictionary<object, Set<IProperty<T, object>>>> m_ViewProperties = new ExtendedDictionary<string, ExtendedDictionary<object, Set<IProperty<T, object>>>>();

        /// <summary>
        /// Contains added types.
        /// </summary>
        private Set<object> m_RegisteredTypes = new Set<object>();

        /// <summary>
        /// Adds a super property to a type. Property instances that belong to such a type, for which no
        /// property is defined that belongs to the type itself, automatically use the property instances
        /// that belong to the super type instead.
        /// </summary>
        /// <param name="subType">Original type.</param>
        /// <param name="superType">Super type of subType.</param>
        public void AddSuperType(object subType, object superType)
        {
            // Indexing creates the set of super types on first use.
            m_SuperTypes[subType].Add(superType);
            m_RegisteredTypes.Add(subType);
        }
        #endregion

        #region Addition of a property to a type, view

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        /// <param name="prop">Property.</param>
        /// <param name="type">Type for which *prop is associated.</param>
        /// <param name="view">Entity manager view for with *prop is associated with type.</param>
        public void SetTypeProperty(IProperty<T, object> prop, object type, string view)
        {
            // Every association is also recorded in the All view.
            m_ViewProperties[view][type].Add(prop);
            m_ViewProperties[AllViewsViewName][type].Add(prop);
            m_RegisteredTypes.Add(type);
        }
        #endregion

        #region Dynamic Properties

        /// <summary>
        /// Association between a type and dynamic properties. If a type is not contained as a key in
        /// m_DynamicPropertiesProperty then m_DynamicPropertiesProperty[null] is returned.
        /// </summary>
        private ExtendedDictionary<string, ExtendedDictionary<object, List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>>> m_DynamicPropertiesProperty;

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        /// <param name="view">View that will show the dynamic properties.</param>
        /// <param name="types">Types for which the properties that are associated by dPP will be shown.</param>
        /// <param name="dPP">IProperty instance that indicates some kind of category to which the new
        /// properties are added. This defines after calling the method how the property is then published
        /// in some kind of protocol (but is not differenciated from other properties). The associated property
        /// delivers a collection that contains pairs that map from category (string) to an additional property to show.</param>
        public void AddDynamicPropertiesProperty(string view, IEnumerable<object> types, IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>> dPP)
        {
            if (types == null)
            {
                // A null type list files the property under the empty-string key.
                // GetDynamicProperties always adds that entry for every type.
                m_DynamicPropertiesProperty[view][""].Add(dPP);
                return;
            }
            foreach (object type in types)
            {
                m_DynamicPropertiesProperty[view][type].Add(dPP);
            }
        }
        #endregion

        #region Querying types and views

        /// <summary>
        /// Should return whether type was manually added by calling AddSuperType or SetTypeProperty.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>True if type was added.</returns>
        public bool IsRegisteredType(object type)
        {
            return m_RegisteredTypes.IsIn(type);
        }

        /// <summary>
        /// Should return whether view was used at some point in AddSuperType or SetTypeProperty.
        /// </summary>
        /// <param name="view">View.</param>
        /// <returns>True if view is added.</returns>
        public bool IsRegisteredView(string view)
        {
            return m_ViewProperties.ContainsKey(view);
        }

        /// <summary>
        /// Should return all views that were added during AddSuperType or SetTypeProperty.
        /// </summary>
        /// <returns>Enumarable with all views.</returns>
        public IEnumerable<string> GetAllViews()
        {
            return m_ViewProperties.Keys;
        }
        #endregion

        #region Default View

        /// <summary>
        /// Should return an abstraction of the views that may be number or strings or whatever.
        /// The abstraction has to be aware of the concept of a default view (arbitrary or arbitrarily
        /// defined) and return the complete collection of possible values.
        /// </summary>
        /// <returns></returns>
        public IType GetViewType()
        {
            return new SimpleType()
            {
                ValuesFunctor = () => WrapTypelessEnumerable<object>.Create(GetAllViews())
            };
        }

        /// <summary>
        /// The default view should be a view in the list of all views as delivered by GetAllViews.
        /// </summary>
        public string DefaultView
        {
            get { return m_DefaultView; }
            set { m_DefaultView = value; }
        }
        private string m_DefaultView;
        #endregion

        #region Utility functors
        /// <summary>
        /// Functor that can be used to access the variables of the type object.
        /// </summary>
        public Functor<string, object> FindTypeFunctor
        {
            get { return m_FindTypeFunctor; }
            set { m_FindTypeFunctor = value; }
        }
        private Functor<string, object> m_FindTypeFunctor;

        /// <summary>
        /// Functor that can be used to access the static members of the class IProperty.
        /// </summary>
        public Functor<string, IProperty<T, object>> FindPropertyFunctor
        {
            get { return m_FindPropertyFunctor; }
            set { m_FindPropertyFunctor = value; }
        }
        private Functor<string, IProperty<T, object>> m_FindPropertyFunctor;

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        public VoidFunctor<IProperty<T, object>, double> ReportSetOrderNumberFunctor { get; set; }

        /// <summary>
        /// Associates *this for the specified purpose (publication).
        /// </summary>
        private void ReportSetOrderNumber(IProperty<T, object> prop, double newOrderNumber)
        {
            if (ReportSetOrderNumberFunctor != null)
            {
                ReportSetOrderNumberFunctor(prop, newOrderNumber);
            }
        }
        #endregion

        /// <summary>
        /// Resets *this to its originaly 'empty' state. After this, no relations exist in
        /// *this instance.
        /// </summary>
        public void Clear()
        {
            // The interpreter initializers are left unchanged.
            m_CategoryRepresentation.Clear();
            m_CompoundProperty.Clear();
            m_ParentCategory.Clear();
            m_PropertyCategory.Clear();
            m_MovedPropertySourceTypes.Clear();
            m_MovedPropertyDestinationType.Clear();
            m_MovedPropertyOriginal.Clear();
            m_SuperTypes.Clear();
            m_ViewProperties.Clear();
            m_RegisteredTypes.Clear();
            m_DynamicPropertiesProperty.Clear();

            ClearSubstructures();
        }

        /// <summary>
        /// Returns a forest of the properties of the given view that are relevant for the given entity t.
        /// </summary>
        /// <param name="view">Entity live view.</param>
        /// <param name="t">An entity object.</param>
        /// <returns>Forest of properties associated with view and entity t.</returns>
        public IForest<IProperty<T, object>> Apply(string view, T t)
        {
            return GetPropertyForest(view, t, GetCompleteForest());
        }

        /// <summary>
        /// Returns a forest of properties for the specified view that are relevant for the given entity t.
        /// </summary>
        private IForest<IProperty<T, object>> GetPropertyForest(string view, T t, IForest<IProperty<T, object>> completeForest)
        {
            IEnumerable<object> types = m_TypeFunctor.Invoke(t);
            IForest<IProperty<T, object>> forestForType = GetForestForType1(view, types, completeForest);
            return CombinePropertyForests(view, t, types, forestForType);
        }

        /// <summary>
        /// Returns a forest of properties for the specified view and a type of given entity t.
        /// </summary>
        internal IForest<IProperty<T, object>> GetPropertyForestReduced(string view, T t, IEnumerable<object> types)
        {
            var realTypes = types.ToList();
            var forestForType = GetForestForTypeReduced(view, realTypes);
            return CombinePropertyForests(view, t, realTypes, forestForType);
        }

        /// <summary>
        /// Calculates a forest of properties for a given entity by calls to the dynamic properties
        /// determined by the types and extracts the properties and categories out of the calculated values.
        /// </summary>
        /// <param name="view">Entity manager view.</param>
        /// <param name="t">Entity.</param>
        /// <param name="types">Types of entity.</param>
        /// <param name="forestForType">Calculated forest that should be combined with dynamic properties.</param>
        /// <returns>Forest of view properties for a given entity.</returns>
        private IForest<IProperty<T, object>> CombinePropertyForests(string view, T t, IEnumerable<object> types, IForest<IProperty<T, object>> forestForType)
        {
            IForest<IProperty<T, object>> dynamicForest  = GetDynamicForest(view, t, types);
            IForest<IProperty<T, object>> result;
            if (dynamicForest != null)
            {
                var f = new CombineForestsForest<IProperty<T, object>>();
                // The combined forest is handed over with its reference count decremented but not
                // freed, so that the distinct-children wrapper owns it. The same is done to the
                // returned forest.
                DisposableBase.DecrementRefCountNoFree1(f);

                f.AddForest(forestForType);
                f.AddForest(dynamicForest);

                // Both sources can supply the same category property, so the children are made
                // distinct.
                result = ForestCreator.CreateDistinctChildrenForest(f, null);
            }
            else
            {
                result = ForestCreator.CreateDistinctChildrenForest(forestForType, null);
            }
            DisposableBase.DecrementRefCountNoFree1(result);
            return result;
        }

        /// <summary>
        /// Counts the total number of calls to GetDynamicProperties.
        /// </summary>
        private long getDynamicPropertiesCallCount = 0;

        /// <summary>
        /// Counts the total number of iterations over enumerators.
        /// </summary>
        private long getDynamicPropertiesLoopCount = 0;

        /// <summary>
        /// Counts the total number of iterations where the enumerator returned non-null values.
        /// </summary>
        private long getDynamicPropertiesFoundCount = 0;

        /// <summary>
        /// Counts the total number of iterations where the enumerator returned non-null values
        /// non-empty values.
        /// </summary>
        private long getDynamicPropertiesNonEmptyCount = 0;

        private readonly Stopwatch getDynamicPropertiesStopwatch = new Stopwatch();

        private readonly ExtendedDictionary<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>, Stopwatch> dynamicPropertiesStopwatchDict = new ExtendedDictionary<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>, Stopwatch>(null, x => new Stopwatch(), true, false);

        /// <summary>
        /// Gets a collection of all Stopwatch objects together with the property for which they measure the time,
        /// sorted by descending elapsed time.
        /// </summary>
        private List<Pair<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>, Stopwatch>> DynamicPropertiesStopwatches
        {
            get
            {
                var result = new List<Pair<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>, Stopwatch>>();
                foreach (var property in dynamicPropertiesStopwatchDict.Keys)
                {
                    result.Add(FTuple.Get(property, dynamicPropertiesStopwatchDict[property]));
                }
                Comparison<Pair<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>, Stopwatch>> comparison = (x, y) => -x.Second.ElapsedTicks.CompareTo(y.Second.ElapsedTicks);
                result.Sort(comparison);
                return result;
            }
        }

        /// <summary>
        /// Should be set to true to collect the times spend for dynamic properties.
        /// </summary>
        public static bool CollectDynamicPropertiesTimes { get; set; }

        /// <summary>
        /// Calculates the dynamic properties of t and applies them in the specified view.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="t">Entity for which the properties are determined.</param>
        /// <param name="types">Types of t.</param>
        /// <returns>Forest describing dynamic categories and properties that should be added for t in the requested protocol.</returns>
        private IForest<IProperty<T, object>> GetDynamicForest(string view, T t, IEnumerable<object> types)
        {
            // A null view yields no dynamic forest at all.
            if (view == null)
            {
                return null;
            }

            // Dynamic properties registered for super types apply to subtypes, so the type set is
            // expanded first.
            types = GetTypesAndSuperTypes(types);
            var nonEmpty = new List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>();

            ++getDynamicPropertiesCallCount;
            getDynamicPropertiesStopwatch.Start();
            // GetDynamicProperties always includes the list stored under the empty-string key, the
            // one used for properties registered without types.
            foreach (var property in GetDynamicProperties(view, types))
            {
                ++getDynamicPropertiesLoopCount;
                Stopwatch currentWatch = null;
                if (CollectDynamicPropertiesTimes)
                {
                    currentWatch = dynamicPropertiesStopwatchDict[property];
                    currentWatch.Start();
                }
                // Every dynamic property is evaluated once here only to find which ones return a
                // non-null result. PropertiesInCategoryCalculator evaluates them again later.
                IEnumerable<Pair<string, IProperty<T, object>>> l = property.GetterFunction.Apply(t);
                if (currentWatch != null)
                {
                    currentWatch.Stop();
                }
                // A non-null but empty result still counts as non-empty for the forest. The empty
                // case only affects getDynamicPropertiesNonEmptyCount.
                if (l != null)
                {
                    ++getDynamicPropertiesFoundCount;
                    if (CompareEnumerables.HasAtLeastCountValues(l, 1))
                    {
                        ++getDynamicPropertiesNonEmptyCount;
                    }
                    nonEmpty.Add(property);
                }
            }
            getDynamicPropertiesStopwatch.Stop();

            // A null return tells CombinePropertyForests to skip combining and to use the type
            // forest alone.
            if (nonEmpty.Count == 0)
            {
                return null;
            }

            var propertiesInCategoryCalculator = new PropertiesInCategoryCalculator(this, t, nonEmpty);

            DynamicForest result = new DynamicForest(this, propertiesInCategoryCalculator);
            DisposableBase.DecrementRefCountNoFree1(result);
            return result;
        }

        private sealed class DynamicForest : BasicForest<IProperty<T, object>>
        {
            private readonly PropertyManager<T> propertyManager;
            private readonly CacheProperty<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>> propertiesInCategoryCalculator;

            internal DynamicForest(PropertyManager<T> propertyManager, PropertiesInCategoryCalculator propertiesInCategoryCalculator)
            {
                this.propertyManager = propertyManager;
                this.propertiesInCategoryCalculator = new CacheProperty<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>>(propertiesInCategoryCalculator);
                // Listening to the calculator is set up only while this forest has subscribers,
                // through the connect and unconnect hooks.
                ChangedWrapper.ConnectFunctor = Connect;
                ChangedWrapper.UnConnectFunctor = Unconnect;
            }

            private void Connect(object o)
            {
                propertiesInCategoryCalculator.Changed += PropertiesInCategoryCalculatorOnChanged;
            }

            private void Unconnect(object o)
            {
                propertiesInCategoryCalculator.Changed -= PropertiesInCategoryCalculatorOnChanged;
            }

            private void PropertiesInCategoryCalculatorOnChanged(object t1, PropertyChangedEventArgs<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>> t2)
            {
                // A null argument signals a general change; listeners have to rebuild rather than
                // apply a delta.
                RaiseEvent((ForestChangedEventArgs<IProperty<T, object>>)null);
            }

            public override IEnumerable<IProperty<T, object>> TopNodes
            {
                // The getter argument is ignored by GetterFunctionImpl, so String.Empty serves
                // only as a key. The top nodes are the children of the root category property.
                get { return propertiesInCategoryCalculator.GetterFunction.Apply(String.Empty).Apply(propertyManager.GetCategoryProperty(String.Empty)); }
            }

            public override IEnumerable<IProperty<T, object>> Children(IProperty<T, object> t)
            {
                // A node that is not a category representation is a leaf here, because only
                // categories have children.
                string category = propertyManager.m_CategoryRepresentation.ReverseApply(t);
                if (category == null)
                {
                    return EmptyEnumerable<IProperty<T, object>>.Create();
                }
                return propertiesInCategoryCalculator.GetterFunction.Apply(String.Empty).Apply(propertyManager.GetCategoryProperty(category));
            }

            public override void Dispose()
            {
                propertiesInCategoryCalculator.Dispose();
                base.Dispose();
            }
        }

        private sealed class PropertiesInCategoryCalculator : PropertyBase<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>>
        {
            private readonly PropertyManager<T> propertyManager;
            private readonly T element;
            private readonly List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>> properties;
            private readonly IFunction<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>> getterFunction;
            private readonly VoidFunctor<object, PropertyChangedEventArgs<T, IEnumerable<Pair<string, IProperty<T, object>>>>> eventHandler;

            internal PropertiesInCategoryCalculator(PropertyManager<T> propertyManager, T element, List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>> properties)
            {
                this.propertyManager = propertyManager;
                this.element = element;
                this.properties = properties;

                getterFunction = new GetterFunctionImpl(this);
                // The handler is created once and stored so that Unconnect removes the same
                // delegate that Connect added.
                eventHandler = EventHandlerHelper.Create<object, PropertyChangedEventArgs<T, IEnumerable<Pair<string, IProperty<T, object>>>>, PropertiesInCategoryCalculator>(PropertyEventHandler, this);

                ChangedWrapper.ConnectFunctor = Connect;
                ChangedWrapper.UnConnectFunctor = Unconnect;
            }

            private void Connect(object o)
            {
                foreach (IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>> property in properties)
                {
                    property.Changed += eventHandler;
                }
            }

            private void Unconnect(object o)
            {
                foreach (IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>> property in properties)
                {
                    property.Changed -= eventHandler;
                }
            }

            /// <summary>
            /// The handler is static and receives the instance as a parameter, so the subscription
            /// made through EventHandlerHelper does not capture this instance in a closure.
            /// </summary>
            private static void PropertyEventHandler(object sender, PropertyChangedEventArgs<T, IEnumerable<Pair<string, IProperty<T, object>>>> args, PropertiesInCategoryCalculator weakThis)
            {
                weakThis.RaiseEvent((PropertyChangedEventArgs<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>>)null);
            }

            public override IFunction<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>> GetterFunction
            {
                get { return getterFunction; }
            }

            private sealed class GetterFunctionImpl : FunctionBase<string, IFunction<IProperty<T, object>, Set<IProperty<T, object>>>>
            {
                private readonly PropertiesInCategoryCalculator property;

                internal GetterFunctionImpl(PropertiesInCategoryCalculator property)
                {
                    this.property = property;
                }

                public override IFunction<IProperty<T, object>, Set<IProperty<T, object>>> Apply(string t)
                {
                    // The dictionary is rebuilt on every Apply, so the dynamic properties are
                    // evaluated again each time. Unknown keys yield a new empty set that is then
                    // cached.
                    ExtendedDictionary<IProperty<T, object>, Set<IProperty<T, object>>> result = new ExtendedDictionary<IProperty<T, object>, Set<IProperty<T, object>>>();
                    result.SetDefaultFunction(x => new Set<IProperty<T, object>>());
                    result.CacheCaculatedValue = true;

                    foreach (IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>> dynamicProperty in property.properties)
                    {
                        IEnumerable<Pair<string, IProperty<T, object>>> propertiesAndCategories = dynamicProperty.GetterFunction.Apply(property.element);
                        if (propertiesAndCategories != null)
                        {
                            foreach (Pair<string, IProperty<T, object>> propertyAndCategory in propertiesAndCategories)
                            {
                                IProperty<T, object> categoryOfProperty = property.propertyManager.GetCategoryProperty(propertyAndCategory.First);
                                if (!result.ContainsKey(categoryOfProperty))
                                {
                                    IProperty<T, object> prop = categoryOfProperty;
                                    string category = propertyAndCategory.First;
                                    while (!String.IsNullOrEmpty(category))
                                    {
                                        // This walks up from the dynamic category to the root and
                                        // links each category property under its parent. The walk
                                        // runs only the first time a category is seen in this
                                        // result, so a chain is never linked twice. The parent
                                        // lookup defaults to the empty string, which ends the loop
                                        // at the root.
                                        category = property.propertyManager.m_ParentCategory[category];
                                        IProperty<T, object> parentproperty = property.propertyManager.GetCategoryProperty(category);
                                        result[parentproperty].Add(prop);
                                        prop = parentproperty;
                                    }                                    
                                }
                                // The dynamic property is always added under its own category,
                                // even when that category's chain was already linked.
                                result[categoryOfProperty].Add(propertyAndCategory.Second);
                            }
                        }                        
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Enumerates all types and super types of the given types.
        /// Does not contain duplicates.
        /// </summary>
        private ICollection<object> GetTypesAndSuperTypes(IEnumerable<object> types)
        {
            // HashSets remove duplicates. A type already in allTypes is not pushed again, so
            // cycles in the super-type graph terminate.
            ICollection<object> allTypes = new HashSet<object>();
            ICollection<object> typeStack = new HashSet<object>(types);
            // while superType is not empty
            while (typeStack.Any())
            {
                object currentType = typeStack.First();
                typeStack.Remove(currentType);
                allTypes.Add(currentType);

                // add supertypes - exclude know types to make graph acyclic
                foreach (var superType in m_SuperTypes[currentType].Where(t => !allTypes.Contains(t)))
                {
                    typeStack.Add(superType);
                }
            }
            return allTypes;
        }

        /// <summary>
        /// Returns a collection that represents all dynamic properties (= all properties for which
        /// AddDynamicPropertiesProperty was called). The property enumerators might be null.
        /// This will never return null but empty enumerables instead.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        private IEnumerable<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>> GetDynamicProperties(string view, IEnumerable<object> types)
        {
            var result = new Set<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>();
            foreach (object t in types)
            {
                result.Add(m_DynamicPropertiesProperty[view][t]);
            }
            result.Add(m_DynamicPropertiesProperty[view][""]);
            return result;
        }

        /// <summary>
        /// Returns the property that represents the given category.
        /// </summary>
        /// <param name="catName">Name of the category.</param>
        /// <returns>Property representing the category.</returns>
        private IProperty<T, object> GetCategoryProperty(string catName)
        {
            return m_CategoryRepresentation.Apply(catName);
        }

        /// <summary>
        /// Returns the forest of categories and properties that belong to the given types in the given view.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="types">Types.</param>
        /// <returns>Forest of categories and properties.</returns>
        public IForest<IProperty<T, object>> GetForestForType(string view, IEnumerable<object> types)
        {
            IForest<IProperty<T, object>> completeForest = GetCompleteForest();
            return GetForestForType1(view, types, completeForest);
        }

        /// <summary>
        /// Builds a forest that only contains the properties of the given types (and their super types) in the given view
        /// together with the categories they belong to.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="types">Types.</param>
        /// <returns>Forest of categories and properties.</returns>
        private IForest<IProperty<T, object>> GetForestForTypeReduced(string view, IEnumerable<object> types)
        {
            IEnumerable<object> typesAndSupertypes = GetTypesAndSuperTypes(types);
            IDictionary<IProperty<T, object>, ICollection<IProperty<T, object>>> childrenDictionary = new Dictionary<IProperty<T, object>, ICollection<IProperty<T, object>>>();
            ICollection<IProperty<T, object>> topNodes = new List<IProperty<T, object>>();
            // Properties are gathered per type and super type. The same property under two types
            // is therefore processed twice, and the second time it joins an already known parent.
            foreach (var property in typesAndSupertypes.SelectMany(type => m_ViewProperties[view][type]))
            {
                IProperty<T, object> node;
                if (IsMovedPropertyAcceptedForType(typesAndSupertypes, property, out node))
                {
                    bool parentKnown = false;
                    string category = m_PropertyCategory[node];
                    // This climbs from the node toward the root, adding a child link at each
                    // level. The climb stops as soon as a category already has children, because
                    // its ancestors were linked earlier.
                    while (!String.IsNullOrEmpty(category))
                    {
                        IProperty<T, object> categoryProperty = m_CategoryRepresentation.Apply(category);
                        ICollection<IProperty<T, object>> children;
                        parentKnown = childrenDictionary.TryGetValue(categoryProperty, out children);
                        if (!parentKnown)
                        {
                            children = new List<IProperty<T, object>>();
                            childrenDictionary.Add(categoryProperty, children);
                        }
                        children.Add(node);
                        if (parentKnown)
                        {
                            break;
                        }
                        node = categoryProperty;
                        category = m_ParentCategory[category];
                    }
                    // Only a chain that reached the root without meeting a known category adds a
                    // top node. A property in the root category becomes a top node itself.
                    if (!parentKnown)
                    {
                        topNodes.Add(node);
                    }
                }
            }
            return new FunctorBasedForest<IProperty<T, object>>(() => topNodes)
            {
                ChildNodesFunctor = parent =>
                {
                    ICollection<IProperty<T, object>> children;
                    if (!childrenDictionary.TryGetValue(parent, out children))
                    {
                        return System.Linq.Enumerable.Empty<IProperty<T, object>>();
                    }
                    return children;
                }
            };
        }

        /// <summary>
        /// Filters the complete forest to the categories and properties of the given types in the given view.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="types">Types.</param>
        /// <param name="completeForest">Forest of all categories and properties.</param>
        /// <returns>Filtered forest.</returns>
        private IForest<IProperty<T, object>> GetForestForType1(string view, IEnumerable<object> types, IForest<IProperty<T, object>> completeForest)
        {
            IProperty<IProperty<T, object>, bool> isPropertyOrCategory = GetIsPropertyOrCategoryOfTypeAndView(view, types, completeForest);
            var filteredForest = new FilteredForest<IProperty<T, object>>(completeForest, isPropertyOrCategory);
            DisposableBase.DecrementRefCountNoFree1(filteredForest);
            return filteredForest;
        }

        /// <summary>
        /// Returns the forest of all categories and properties managed by *this.
        /// </summary>
        /// <returns>Forest of all categories and properties.</returns>
        public IForest<IProperty<T, object>> GetCompleteForest()
        {
            return new FunctorBasedForest<IProperty<T, object>>(() => GetAllTopNodes())
            {
                ChildNodesFunctor = prop => GetAllChildren(prop)
            };
        }

        /// <summary>
        /// Returns all regular properties (no categories) of entity t in the given view.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="t">Entity.</param>
        /// <returns>Properties of t in breadth first order.</returns>
        public IEnumerable<IProperty<T, object>> GetRelevantProperties(string view, T t)
        {
            IEnumerable<object> types = m_TypeFunctor.Invoke(t);
            IForest<IProperty<T, object>> forest = GetPropertyForestReduced(view, t, types);
            return ForestBreadthFirstEnumerable.Create(forest, forest.TopNodes).Where(IsRegularProperty);
        }

        /// <summary>
        /// Creates the property that represents a category.
        /// </summary>
        /// <param name="category">Name of the category.</param>
        /// <returns>Property representing the category.</returns>
        private IProperty<T, object> CreateCategoryRepresentation(string category)
        {
            var categoryProperty = SimpleProperty<T, object>.CreateWithDictionary();
            // Category representations do not raise change events.
            categoryProperty.ChangedWrapper.IgnoreEventHandlers = true;
            categoryProperty.SetAdditionalInformation("Caption", category);
            return categoryProperty;
        }

        /// <summary>
        /// Returns all categories and properties of the root category.
        /// </summary>
        private IEnumerable<IProperty<T, object>> GetAllTopNodes()
        {
            return GetAllChildren("");
        }

        /// <summary>
        /// Returns all sub categories and properties of prop if prop represents a category.
        /// </summary>
        private IEnumerable<IProperty<T, object>> GetAllChildren(IProperty<T, object> prop)
        {
            // A prop that represents no category has no children.
            string category = m_CategoryRepresentation.Reverse(prop);
            if (category == null)
            {
                return new EmptyEnumerable<IProperty<T, object>>();
            }
            return GetAllChildren(category);
        }

        /// <summary>
        /// Returns all properties and sub categories of the given category.
        /// </summary>
        private IEnumerable<IProperty<T, object>> GetAllChildren(string cat)
        {
            // The sub-categories are those whose parent is cat, read through the backward
            // relation. Direct properties are listed before them.
            IEnumerable<string> subCategories = m_ParentCategory.GetRelatedBackward(cat);
            IEnumerable<IProperty<T, object>> subCategoryProperties = new FunctorApplyEnumerable<string, IProperty<T, object>>(GetCategoryProperty, subCategories);
            IEnumerable<IProperty<T, object>> properties = m_PropertyCategory.GetRelatedBackward(cat);
            return JoinEnumerables<IProperty<T, object>>.Create1(new IEnumerable<IProperty<T, object>>[] { properties, subCategoryProperties });
        }

        /// <summary>
        /// Returns true iff prop does not represent a category.
        /// </summary>
        /// <param name="prop">Property.</param>
        /// <returns>True iff prop is a regular property.</returns>
        public bool IsRegularProperty(IProperty<T, object> prop)
        {
            // Reverse is used, not the defaulting Apply, so this check never creates a category
            // representation.
            return m_CategoryRepresentation.Reverse(prop) == null;
        }

        /// <summary>
        /// Recursive query whether prop is a property of allTypes (or its supertypes) recursively.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="type">Single instance type</param>
        /// <param name="prop">Property or category.</param>
        /// <param name="visitedTypes">Types already walked, each type is walked once only.</param>
        /// <returns>True iff type or the super type of type recursively has prop as a property inside view.</returns>
        private bool IsPropertyOfTypeAndViewRecursive(string view, object type, IProperty<T, object> prop, ICollection<object> visitedTypes)
        {
            // Indexing a missing view or type caches empty entries, so queries also grow
            // m_ViewProperties.
            if (m_ViewProperties[view][type].IsIn(prop))
            {
                return true;
            }
            // exclude visited types, so a cycle in the super-type graph terminates
            foreach (object superType in m_SuperTypes[type].Where(t => !visitedTypes.Contains(t)))
            {
                visitedTypes.Add(superType);
                if (IsPropertyOfTypeAndViewRecursive(view, superType, prop, visitedTypes))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recursive query whether prop is a property of allTypes (or its supertypes) recursively.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="types">Types.</param>
        /// <param name="prop">Property or category.</param>
        /// <returns>True iff type or the super type of type recursively has prop as a property inside view.</returns>
        private bool IsPropertyOfTypeAndViewRecursive(string view, IEnumerable<object> types, IProperty<T, object> prop)
        {
            // prop is replaced by the out value, which equals the input, and the recursive check
            // then runs on it. A move made for a super type applies to its subtypes as well.
            if (!IsMovedPropertyAcceptedForType(GetTypesAndSuperTypes(types), prop, out prop))
            {
                return false;
            }
            ICollection<object> visitedTypes = new HashSet<object>(types);
            return types.Any(type => IsPropertyOfTypeAndViewRecursive(view, type, prop, visitedTypes));
        }

        /// <summary>
        /// returns a functor that returns true iff the property is a property of allTypes (or its supertypes) recursively.
        /// </summary>
        /// <param name="view">the view for which the functor is valid.</param>
        /// <param name="types">a list of types.</param>
        /// <returns>a functor like described above.</returns>
        private Functor<IProperty<T, object>, Bool3> IsPropertyOfTypeAndViewFunctor(string view, IEnumerable<object> types)
        {
            IEnumerable<object> typesAndSupertypes = GetTypesAndSuperTypes(types);
            var propertiesOfTypesInView = new HashSet<IProperty<T, object>>();
            foreach (var property in typesAndSupertypes.SelectMany(type => m_ViewProperties[view][type]))
            {
                IProperty<T, object> originalProperty;
                if (IsMovedPropertyAcceptedForType(typesAndSupertypes, property, out originalProperty))
                {
                    propertiesOfTypesInView.Add(originalProperty);

                    // Every ancestor category of an accepted property is also marked, so the
                    // filter keeps the path from the root down to the property.
                    var category = m_PropertyCategory[originalProperty];
                    while (!String.IsNullOrEmpty(category))
                    {
                        var categoryProperty = m_CategoryRepresentation.Apply(category);
                        propertiesOfTypesInView.Add(categoryProperty);
                        category = m_ParentCategory[category];
                    }
                }
            }
            // This functor answers only from the set computed above; later changes to the manager
            // are not reflected in it.
            return property => new Bool3(propertiesOfTypesInView.Contains(property));
        }

        /// <summary>
        /// Recursive Query whether prop is a valid property for a property that was moved using one of
        /// SetPropertyCategoryForType.
        /// </summary>
        /// <param name="allTypes">All types of object to be checked.</param>
        /// <param name="property">Property to be checked.</param>
        /// <param name="originalProperty">Set to the property parameter.</param>
        /// <returns></returns>
        private bool IsMovedPropertyAcceptedForType(IEnumerable<object> allTypes, IProperty<T, object> property, out IProperty<T, object> originalProperty)
        {
            // The out value is always the input property. Callers that rely on a mapping to the
            // original get none here.
            originalProperty = property;

            ExtendedDictionary<object, IProperty<T, object>> movedForTypes;
            // For an original that has proxies, the original is rejected when any of the given
            // types has its own proxy, so that the proxy takes its place.
            if (m_MovedPropertySourceTypes.TryGetValue(property, out movedForTypes))
            {
                if (allTypes.Any(movedForTypes.ContainsKey))
                {
                    return false;
                }
            }
            else
            {
                object type;
                // For a proxy, acceptance requires that one of the types equals its destination
                // type. Default Equals is used here rather than the type comparer.
                if (m_MovedPropertyDestinationType.TryGetValue(property, out type))
                {
                    if (!allTypes.Any(type.Equals))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// returns true iff property is a property of allTypes (or its supertypes) recursively.
        /// </summary>
        /// <param name="view">the view for which the property should be checked.</param>
        /// <param name="types">a list of types.</param>
        /// <param name="prop">the property.</param>
        /// <returns></returns>
        private Bool3 IsPropertyOfTypeAndView(string view, IEnumerable<object> types, IProperty<T, object> prop)
        {
            // Category nodes answer Unknown. The InheritProperty in
            // GetIsPropertyOrCategoryOfTypeAndView then decides them from the forest below.
            if (!IsRegularProperty(prop))
            {
                return Bool3.Unknown;
            }
            return new Bool3(IsPropertyOfTypeAndViewRecursive(view, types, prop));
        }

        /// <summary>
        /// returns a enumerator, that determine wether an property is a property of allTypes (or its
        /// supertypes) recursively.
        /// </summary>
        /// <param name="view">the view for which the properties are considered.</param>
        /// <param name="types">a list of types.</param>
        /// <returns>an collection like descibed above.</returns>
        private IProperty<IProperty<T, object>, Bool3> GetIsPropertyOfTypeAndView(string view, IEnumerable<object> types)
        {
            var property = new SimpleProperty<IProperty<T, object>, Bool3>();
            property.SetGetterFunction(prop => IsPropertyOfTypeAndView(view, types, prop));
            return property;
        }

        /// <summary>
        /// Returns a collection of properties, indicating whether a property is a property of types that are used in a specified view.
        /// In contrast to GetIsPropertyOfTypeAndView it indicates as well whether the property is category.
        /// </summary>
        /// <param name="view">the view for which the properties are considered.</param>
        /// <param name="types">a list of types.</param>
        /// <param name="forest"></param>
        /// <returns>an enumarator like described above.</returns>
        private IProperty<IProperty<T, object>, bool> GetIsPropertyOrCategoryOfTypeAndView(string view, IEnumerable<object> types, IForest<IProperty<T, object>> forest)
        {
            IProperty<IProperty<T, object>, Bool3> property = GetIsPropertyOfTypeAndView(view, types);
            // The three b.IsTrue lambdas turn the Bool3 into a plain bool. Only a definite true
            // keeps a node, and the inheritance over the forest settles the Unknown values of the
            // category nodes.
            return new InheritProperty<IProperty<T, object>, Bool3, bool>(property,
                (prop1, b) => b.IsTrue, forest, (prop1, b) => b.IsTrue, (prop1, b) => b.IsTrue, null);
        }

        #region Interpreter related methods

        private List<VoidFunctor<SimpleInterpreter.SimpleInterpreter>> simpleInterpreterInitializers = new List<VoidFunctor<SimpleInterpreter.SimpleInterpreter>>();

        /// <summary>
        /// The commands that constitute *this instance are registered for simple Interpretation. The interpreter
        /// is also extendable by other commands.
        /// </summary>
        /// <returns>Interpreter that has all commands of *this registered.</returns>
        public SimpleInterpreter.SimpleInterpreter GetDefaultInterpreter()
        {
            var simpleInterpreter = new SimpleInterpreter.SimpleInterpreter();
            AddInterpreterCommands(simpleInterpreter);
            return simpleInterpreter;
        }

        /// <summary>
        /// Adds an initializer to *this which can be executed to modify the Commands of an interpreter
        /// in order to add more PropertyManager commands.
        /// </summary>
        /// <param name="f">Initialization functor.</param>
        public void AddSimpleInterpreterInitializer(VoidFunctor<SimpleInterpreter.SimpleInterpreter> f)
        {
            simpleInterpreterInitializers.Add(f);
        }

        /// <summary>
        /// Adds the commands associated with this class to an sI instance.
        /// </summary>
        /// <param name="sI">Interpreter that executes all commands of *this.</param>
        public void AddInterpreterCommands(SimpleInterpreter.SimpleInterpreter sI)
        {
            sI.AddInterpreterFunctor("SetPropertyOrderNumber", InterpretSetPropertyOrderNumber());
            sI.AddInterpreterFunctor("ClearPropertyManager", InterpretClearPropertyManager());
            sI.AddInterpreterFunctor("AddCategories", InterpretAddSubCategories());
            sI.AddInterpreterFunctor("AddPropertiesToCategory", InterpretAddPropertiesToCategory());
            sI.AddInterpreterFunctor("AddSuperTypesToType", InterpretAddSuperTypesToType());
            sI.AddInterpreterFunctor("AddPropertiesToType", InterpretAddPropertiesToType());
            sI.AddInterpreterFunctor("AddCategoriesToType", InterpretAddCategoriesToType());
            sI.AddInterpreterFunctor("AddPropertiesToCompoundProperty", InterpretAddPropertiesToCompoundProperty());
            sI.AddInterpreterFunctor("AddDynamicPropertiesProperty", InterpretAddDynamicPropertiesProperty());
            AddInterpreterCommandsSubstructures(sI);

            // Initializers run after the built-in commands, so they can replace them.
            foreach (VoidFunctor<SimpleInterpreter.SimpleInterpreter> f in simpleInterpreterInitializers)
            {
                f(sI);
            }
        }

        /// <summary>
        /// This is the command by that the order of properties and categories can be set to specific values.
        /// </summary>
        /// <returns>Command to set the order of properties and categories.</returns>
        private DocumentedCommand InterpretSetPropertyOrderNumber()
        {
            // Each call appends one resolved property to the accumulating list, creating the list
            // on the first call. A string that cannot be resolved adds a null entry.
            Func<object, IList<IProperty<T, object>>, IList<IProperty<T, object>>> getPropertyFunc = (prop, propList) =>
            {
                if (propList == null)
                {
                    propList = new List<IProperty<T, object>>();
                }
                IProperty<T, object> property = GetAsProperty(prop);
                propList.Add(property);
                return propList;
            };

            // Category names are resolved through GetCategoryProperty, which creates and caches a
            // representation for a name that has none yet.
            Func<string, IList<IProperty<T, object>>, IList<IProperty<T, object>>> getCategoryFunc = (cat, propList) =>
            {
                if (propList == null)
                {
                    propList = new List<IProperty<T, object>>();
                }
                IProperty<T, object> property = GetCategoryProperty(cat);
                propList.Add(property);
                return propList;
            };

            var builder = new DocumentedCommandBuilder("SetPropertyOrderNumber");
            {
                builder.ShortDescription =
                    "Command that is used to set AdditionalInformation 'OrderNumber' for IProperty instances";
                builder.LongDescription =
                    "This command allows to associate a double value with each provided IProperty-instance using AdditionalInformation 'OrderNumber'. " +
                    "This information might be used to order the properties managed by *this (e.g. in a PropertyGrid). " +
                    "You specify the properties to be changed using mulit-Argument 'Property' and the categories using 'Category'. Each value " +
                    "can either be the IProperty itself or a string that identifies the IProperty. The first specified IProperty gets the value specfied by " +
                    "attribute 'OrderNumber' associated. The second specified IProperty get the value specified by attribute 'OrderNumber plus the value specified by " +
                    "attribute 'Increment' associated. For every further IProperty the associated OrderNumber is further increased. " +
                    "After setting the OrderNumber for the specified properties the OrderNumber for the specified categories is set (further increasing the order number).";
                Func<DocumentedCommandBuilderContext, double, double> orderNumberFunc = builder.AddAttribute<double>("OrderNumber",
                    "Order number that is set for the first property specified by multi-argument 'Properties'");
                Func<DocumentedCommandBuilderContext, double, double> incrementFunc = builder.AddAttribute<double>("Increment",
                    "Value by which OrderNumber is incremented for each additional property and later for each category");
                builder.AddActionMultiArgument("Property", "PropertyList", getPropertyFunc, "Property for which OrderNumber will be set, either an IProperty or a string which represents an IProperty");
                Func<DocumentedCommandBuilderContext, IList<IProperty<T, object>>> categoriesFunc = builder.AddActionMultiArgument("Category", "PropertyList", getCategoryFunc,
                    "Category for which OrderNumber will be set represented by their names");
                builder.AddIndex("PropertyManager", "Property", "Category", "Order");

                // The defaults are 1.0 for both OrderNumber and Increment when the attributes are
                // absent.
                builder.CommandFunc = context =>
                    {
                        // Only the categories list receives order numbers here; each one gets the
                        // current number and then the number grows by Increment. With OrderNumber
                        // 10 and Increment 0.5, three categories get 10, 10.5 and 11.
                        double currentOrderNumber = orderNumberFunc(context, 1.0);
                        double increment = incrementFunc(context, 1.0);
                        IList<IProperty<T, object>> categoriesList = categoriesFunc(context);
                        if (categoriesList != null)
                        {
                            foreach (IProperty<T, object> property in categoriesList)
                            {
                                ReportSetOrderNumber(property, currentOrderNumber);
                                property.SetAdditionalInformation(OrderNumberAdditionalInformationName, currentOrderNumber);
                                currentOrderNumber += increment;
                            }
                        }
                        return null;
                    };
                return builder.Command;
            }
        }

        /// <summary>
        /// This is the command by that all properties and categories can be removed from the *this instances.
        /// </summary>
        /// <returns>Command to clear the *this instance.</returns>
        private DocumentedCommand InterpretClearPropertyManager()
        {
            var command = new DocumentedCommand("Clear the PropertyManager");
            command.LongDescription = "Clear all the association stored in the PropertyManager";
            command.SetReturn<PropertyManager<T>>("PropertyManager instance that was cleared");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                Clear();
                return this;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to create sub-categories.
        /// </summary>
        /// <returns>Command to add sub-categories.</returns>
        private DocumentedCommand InterpretAddSubCategories()
        {
            var command = new DocumentedCommand("Add sub-categories to a category");

            command.AddAttribute<string>("ParentCategory", "Name of parent category of the sub-categories (default is \"\")");
            command.AddPositionalArgument<string>("Name of sub-category to be added");
            command.SetReturn<string>("Name of parent category");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                // The parent defaults to the root category, the empty string.
                string parentCategory = sI.GetStringAttribute(node, "ParentCategory", "");
                foreach (var z in sI.GetInterpretAllChildren(node))
                {
                    // Child results that are not strings are skipped silently.
                    string subCategory = z as string;
                    if (subCategory != null)
                    {
                        AddSubCategory(subCategory, parentCategory);
                    }
                }
                return parentCategory;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to create properties
        /// </summary>
        /// <returns>Command to add properties to a category.</returns>
        private DocumentedCommand InterpretAddPropertiesToCategory()
        {
            var command = new DocumentedCommand("Add properties to parent category");

            command.AddAttribute<double>("OrderNumber", "Order number assigned to first property added to ParentCategory");
            command.AddAttribute<double>("Increment", "Increment by which the order number is incremented for every additional property added to ParentCategory");
            command.AddAttribute<string>("ParentCategory", "Name of parent category of the sub-categories (default is \"\")");
            command.AddPositionalArgument<IProperty<T, object>>("IProperty to be added to parent category", "IProperty to be added to parent category. If this is a string it is automatically translated into an IProperty using FindPropertyFunctor");
            command.AddAttribute<string>("Types",
                "Types for which the provided dynamic properties apply",
                "Name of type to which the IProperty instances are added. If this parameter is used, it overrides the default category definition for the property. " +
                "The provided string is interpreted as a comma separated list of types. The order number is not modified in this case.");
            command.SetReturn<string>("Name of parent category");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                string parentCategory = sI.GetStringAttribute(node, "ParentCategory", "");
                double orderNumber = sI.GetDoubleAttribute(node, "OrderNumber", 1.0);
                double orderNumberIncrement = sI.GetDoubleAttribute(node, "Increment", 1.0);

                // types that we want to re-assign the property (object) to
                ICollection<object> types = new Collection<object>();
                string typesString;
                // A Types attribute that is absent or empty leaves the list empty and selects the
                // plain recategorisation.
                if (sI.HasAttribute(node, "Types", out typesString) && !String.IsNullOrEmpty(typesString))
                {
                    foreach (string typeName in typesString.Split(','))
                    {
                        var type = m_FindTypeFunctor.Invoke(typeName);
                        if (type == null)
                        {
                            throw new ExceptionBase("No type for name", null, typeName);
                        }
                        types.Add(type);
                    }
                }

                foreach (var p in sI.GetInterpretAllChildren(node))
                {
                    IProperty<T, object> prop = GetAsProperty(p);
                    if (prop != null)
                    {
                        // not moved property
                        if (!types.Any())
                        {
                            // A property without Types is recategorised for all types, and its own
                            // order number is overwritten.
                            SetPropertyCategory(prop, parentCategory);
                            prop.SetAdditionalInformation(OrderNumberAdditionalInformationName,
                                orderNumber);
                        }
                        else
                        {
                            // moderately complicated moving prop to the new category which only applies for a set of specific types
                            // and not to others (existing to other types, objects are calculated fresh)

                            // group views that are referenced by the moved / current types
                            var viewsToTypes = new Dictionary<string, ICollection<object>>();
                            // This collects every view and registered type that currently lists
                            // prop, so each proxy can be registered in the same places. The All
                            // view is among them, because SetTypeProperty always adds to it.
                            foreach (var view in m_ViewProperties.Keys)
                            {
                                foreach (var type in m_RegisteredTypes.Where(
                                    type => m_ViewProperties[view][type].Contains(prop)))
                                {
                                    ICollection<object> viewTypes;
                                    if (!viewsToTypes.TryGetValue(view, out viewTypes))
                                    {
                                        viewTypes = new HashSet<object>();
                                        viewsToTypes.Add(view, viewTypes);
                                    }
                                    viewTypes.Add(type);
                                }
                            }
                            // move prop to specific type
                            foreach (var type in types)
                            {
                                // One proxy is created per named type. All of them share the order
                                // number of this property before it is incremented.
                                IProperty<T, object> proxyProperty = SetPropertyCategoryForType(prop, parentCategory, type);
                                proxyProperty.SetAdditionalInformation(OrderNumberAdditionalInformationName, orderNumber);
                                // "re-assign" to all referenced views (includes All-View)
                                foreach (var view in viewsToTypes)
                                {
                                    foreach (var t in view.Value)
                                    {
                                        SetTypeProperty(proxyProperty, t, view.Key);
                                    }
                                }
                            }
                        }
                        // The increment applies once for each property that resolved, whether or
                        // not it was moved.
                        orderNumber += orderNumberIncrement;
                    }
                }
                return parentCategory;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to add super types to a certain type.
        /// </summary>
        /// <returns>Command that adds super types to a type.</returns>
        private DocumentedCommand InterpretAddSuperTypesToType()
        {
            var command = new DocumentedCommand("Add super types to a type");

            command.AddAttribute<string>("Subtype", "Name of type to add super types to");
            command.AddPositionalArgument<string>("Name of super type to add to type");
            command.SetReturn<string>("Subtype to which super types were added");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                // The sub-type and super types are stored as their names, not resolved through
                // FindTypeFunctor.
                string typeName = sI.GetStringAttribute(node, "Subtype", null);
                if (typeName == null)
                {
                    throw new Exception("AddSuperTypesToType has no Subtype defined");
                }
                foreach (var child in sI.GetInterpretAllChildren(node))
                {
                    string name = sI.ConvertToString(child);
                    if (name != null)
                    {
                        AddSuperType(typeName, name);
                    }
                }
                return typeName;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to associated properties with a type and view.
        /// </summary>
        /// <returns>Command that adds properties to a type.</returns>
        private DocumentedCommand InterpretAddPropertiesToType()
        {
            var command = new DocumentedCommand("Add IProperty instances to a type, view pair");

            command.AddAttribute<string>("View", "Name of view for which the IProperty instances are added to the type (if not specified the DefaultView)");
            command.AddAttribute<string>("TypeName", "Name of type to which the IProperty instances are added");

            command.AddPositionalArgument<IProperty<T, object>>("IProperty to be added to type, view pair", "IProperty to be added to type, view pair. If this is a string it is automatically translated into an IProperty using FindPropertyFunctor");
            command.SetReturn<string>("Type to which IProperty instances were added");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                var view = sI.GetStringAttribute(node, "View", m_DefaultView);
                var typeName = sI.GetStringAttribute(node, "TypeName", null);

                var type = m_FindTypeFunctor.Invoke(typeName);
                if (type == null)
                {
                    throw new ExceptionBase("No type for name", null, typeName);
                }

                foreach (var p in sI.GetInterpretAllChildren(node))
                {
                    IProperty<T, object> prop = GetAsProperty(p);
                    if (prop != null)
                    {
                        // account for moved properties!
                        ExtendedDictionary<object, IProperty<T, object>> movedProperties;
                        // Existing proxies of the property are also registered for their own
                        // destination types in this view, so a moved property is never missing
                        // there.
                        if (m_MovedPropertySourceTypes.TryGetValue(prop, out movedProperties))
                        {
                            foreach (var movedTypes in movedProperties.Keys)
                            {
                                // SetTypeProperty also adds to the All view and marks the type as
                                // registered.
                                SetTypeProperty(movedProperties[movedTypes], movedTypes, view);
                            }
                        }

                        SetTypeProperty(prop, type, view);
                    }
                }
                return type;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to add categories to a certain type, view pair.
        /// </summary>
        /// <returns>Command that adds the categories of child properties to a type.</returns>
        private DocumentedCommand InterpretAddCategoriesToType()
        {
            var command = new DocumentedCommand("Add add the IProperty instances that belong to a category to a type, view pair");

            command.AddAttribute<string>("View", "Name of view for which the IProperty instances are added to the type (if not specified the DefaultView)");
            command.AddAttribute<string>("TypeName", "Name of type to which the IProperty instances are added");
            command.AddPositionalArgument<string>("Category from which the IProperty instances to be added to type, view pair are taken");
            command.SetReturn<string>("Type to which IProperty instances were added");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                var view = sI.GetStringAttribute(node, "View", m_DefaultView);
                var typeName = sI.GetStringAttribute(node, "TypeName", null);

                var type = m_FindTypeFunctor.Invoke(typeName);
                if (type == null)
                {
                    throw new ExceptionBase("No type for name", null, typeName);
                }

                foreach (var p in sI.GetInterpretAllChildren(node))
                {
                    string category = sI.ConvertToString(p);
                    if (category != null)
                    {
                        // Only the direct properties of the category are added; sub-categories and
                        // their properties are not.
                        foreach (var prop in m_PropertyCategory.Reverse(category))
                        {
                            SetTypeProperty(prop, type, view);
                        }
                    }
                }
                return type;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to associated compound properties with other properties.
        /// </summary>
        /// <returns>Command that creates compound properties.</returns>
        private DocumentedCommand InterpretAddPropertiesToCompoundProperty()
        {
            var command = new DocumentedCommand("Define a compound property, i.e. a property that itself consists of properties");
            command.AddAttribute<string>("CompoundProperty", "Name of compound property");
            command.AddPositionalArgument<IProperty<T, object>>("IProperty that belongs to the compound property", "IProperty to be added to type, view pair. If this is a string it is automatically translated into an IProperty using FindPropertyFunctor");
            command.SetReturn<IProperty<T, object>>("Compound property");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                var compoundPropertyName = sI.GetStringAttribute(node, "CompoundProperty", null);

                // A missing CompoundProperty attribute or a name that does not resolve gives a
                // null compound property, which is still stored for each child.
                var compoundProperty = GetAsProperty(compoundPropertyName);

                foreach (var p in sI.GetInterpretAllChildren(node))
                {
                    IProperty<T, object> prop = GetAsProperty(p);
                    if (prop != null)
                    {
                        SetCompoundProperty(prop, compoundProperty);
                    }
                }
                return compoundProperty;
            });
            return command;
        }

        /// <summary>
        /// This is the command that is used to associate an view and types with an IProperty that instantiates dynamic properties.
        /// </summary>
        /// <returns>Command that initializes dynamic view related properties.</returns>
        private DocumentedCommand InterpretAddDynamicPropertiesProperty()
        {
            var command = new DocumentedCommand("Add IProperty used to determine dynamic properties");
            command.AddArgument<string>("View", "View to add dynamic properties property for");
            command.AddArgument<IEnumerable<string>>("Types", "Types for which the provided dynamic properties apply", "With this argument it can be specified for which types the afterwards provided dynamic properties make sense. When this is null then the provided dynamic properties apply to all types. You can specify a string which then is interpreted as a comma separated list of types. The empty string represents all types.");
            command.AddAttribute<int>("OrderNumber", "OrderNumber used to initialize InterpreterContext used by other commands to determine default order number");
            command.AddPositionalArgument<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>("Dynamic properties property to add to PropertyManager");
            command.SetReturn<object>("Always returns null");
            command.AddIndex("Property");
            command.SetFullCommandFunctor((sI, node) =>
            {
                var orderNumber = sI.GetDoubleAttribute(node, "OrderNumber", 0.0);
                // The context is pushed before any child is interpreted and is popped in finally,
                // so the nesting stays balanced even when interpretation throws.
                PushInterpreterContext();
                SetInterpreterContextOrderNumber(orderNumber);
                try
                {
                    var view = sI.GetStringAttribute(node, "View", DefaultView);
                    IEnumerable<object> types = null;
                    string typesString = sI.GetStringAttribute(node, "Types", null);
                    if (!String.IsNullOrEmpty(typesString))
                    {
                        // Types given as text are kept as name strings, split on commas. No lookup
                        // through FindTypeFunctor happens here.
                        types = new Set<object> { typesString.Split(',') };
                    }

                    // The children are processed in document order. A View or Types child only
                    // affects dynamic properties that follow it, and a null types value registers
                    // them for all types.
                    foreach (XmlNode xmlNode in node.ChildNodes)
                    {
                        object obj = sI.Interpret(xmlNode);
                        string role = sI.GetRoleAttribute(xmlNode);
                        switch (role)
                        {
                            case "View":
                                view = sI.ConvertToString(obj);
                                break;
                            case "Types":
                                {
                                    string typeString = obj as string;
                                    if (typeString != null)
                                    {
                                        types = new Set<object> { typeString.Split(',') };
                                        // continue and break have the same effect inside this
                                        // switch.
                                        continue;
                                    }
                                    types = sI.ConvertToIEnumerable<object>(xmlNode, obj);
                                    break;
                                }

                            default:
                                var prop = GetAsDynamicPropertyProperty(sI, xmlNode, obj);
                                if (prop != null)
                                {
                                    AddDynamicPropertiesProperty(view, types, prop);
                                }
                                break;
                        }
                    }
                }
                finally
                {
                    PopInterperterContext();
                }
                return null;
            });
            return command;
        }

        /// <summary>
        /// Helper method to interpret an object as an IProperty.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private IProperty<T, object> GetAsProperty(object obj)
        {
            var prop = obj as IProperty<T, object>;
            if (prop != null)
            {
                return prop;
            }
            var name = obj as String;
            // A string resolves only when FindPropertyFunctor is set; otherwise the result is null
            // and callers skip it.
            if (name != null && m_FindPropertyFunctor != null)
            {
                return m_FindPropertyFunctor(name);
            }
            return null;
        }

        /// <summary>
        /// Helper method to interpret an object as an IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>.
        /// </summary>
        private IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>> GetAsDynamicPropertyProperty(SimpleInterpreter.SimpleInterpreter sI, XmlNode node, object obj)
        {
            var prop1 = obj as IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>;
            if (prop1 != null)
            {
                return prop1;
            }
            // A property that yields plain properties is adapted into category pairs. The category
            // comes from each property's Category information, and the node's Category attribute
            // is used as the fallback.
            var prop2 = obj as IProperty<T, IEnumerable<IProperty<T, object>>>;
            if (prop2 != null)
            {
                var category = sI.GetStringAttribute(node, "Category", "");
                var result = SimpleProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>.CreateWithDictionary();
                result.SetGetterFunction(t =>
                    {
                        var tmpval = prop2.GetterFunction.Apply(t);
                        if (tmpval == null)
                        {
                            return null;
                        }
                        return new FunctorApplyEnumerable<IProperty<T, object>, Pair<string, IProperty<T, object>>>(
                            p => FTuple.Get((p.AdditionalInformation("Category") as String) ?? category, p), tmpval);
                    });
                VoidFunctor<object, PropertyChangedEventArgs<T, IEnumerable<IProperty<T, object>>>> eH = (sender, eA) =>
                    {
                        result.RaiseEvent(null);
                    };
                // The adapter subscribes to the source only while the adapter itself has
                // listeners.
                result.ChangedWrapper.ConnectFunctor = a => { prop2.Changed += eH; };
                result.ChangedWrapper.UnConnectFunctor = a => { prop2.Changed -= eH; };
                return result;
            }
            return null;
        }
        #endregion
        #endregion

        #region Forest creation for Apply, Substructures related

        /// <summary>
        /// Maps a type to the substructure ids of its properties.
        /// </summary>
        private readonly IDictionary<object, IDictionary<IProperty<T, object>, string>> substructuresOfProperty;

        /// <summary>
        /// Maps a parent type to the substructure ids of its child types.
        /// </summary>
        private readonly IDictionary<object, IDictionary<object, string>> substructuresOfType;

        private readonly List<string> substructuresSorted = new List<string>();

        /// <summary>
        /// Command that defines a substructure.
        /// </summary>
        private const string AddSubstructureCommandName = "AddSubstructure";

        /// <summary>
        /// Command that allows to map a type of a child node to a substructure for a given parent type.
        /// </summary>
        private const string AddSubstructureToTypeCommandName = "AddSubstructureToType";

        private const string AddPropertyToSubstructureCommandName = "AddPropertyToSubstructure";

        private string defaultSubstructure = string.Empty;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeFunctor">Functor that calculates the types of a managed object.</param>
        /// <param name="typeEquality">IEqualityComparer to compare types with.</param>
        public PropertyManager(Functor<T, object> typeFunctor, IEqualityComparer<object> typeEquality) :
            this(t => new OneValueEnumerable<object>(typeFunctor(t)), typeEquality)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeFunctor">Functor that calculates the types of a managed object.</param>
        /// <param name="typeEquality">IEqualityComparer to compare types with.</param>
        public PropertyManager(Functor<T, IEnumerable<object>> typeFunctor, IEqualityComparer<object> typeEquality)
        {
            TypeFunctor = typeFunctor;
            DefaultView = AllViewsViewName;
            m_TypeEqualityComparer = typeEquality;

            m_CategoryRepresentation = new ExtendedDictionaryInjective<string, IProperty<T, object>>();
            // Category representations are created on first lookup and cached. The mapping is
            // injective, so a property leads back to exactly one name.
            m_CategoryRepresentation.SetDefaultFunction(CreateCategoryRepresentation);
            m_CategoryRepresentation.CacheCaculatedValue = true;

            // An unknown category or property maps to the empty string, which is the root. Upward
            // walks depend on this to stop.
            m_ParentCategory.DefaultFunction = new SimpleFunction<string, string>(x => string.Empty);

            m_PropertyCategory.DefaultFunction = new SimpleFunction<IProperty<T, object>, string>(x => string.Empty);

            m_SuperTypes =
                new ExtendedDictionary<object, Set<object>>(null, null, false, false);
            m_SuperTypes.SetDefaultFunction(a => new Set<object>());
            m_SuperTypes.CacheCaculatedValue = true;

            m_ViewProperties = new ExtendedDictionary<string, ExtendedDictionary<object, Set<IProperty<T, object>>>>();
            m_ViewProperties.SetDefaultFunction(
                a =>
                {
                    // The per-view type dictionary uses the type comparer. m_SuperTypes and the
                    // dynamic property maps do not.
                    var x = new ExtendedDictionary<object, Set<IProperty<T, object>>>(m_TypeEqualityComparer);
                    x.SetDefaultFunction(c => new Set<IProperty<T, object>>());
                    x.CacheCaculatedValue = true;
                    return x;
                });
            m_ViewProperties.CacheCaculatedValue = true;

            m_DynamicPropertiesProperty =
                new ExtendedDictionary<string, ExtendedDictionary<object, List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>>>();
            m_DynamicPropertiesProperty.SetDefaultFunction(x =>
                {
                    var d = new ExtendedDictionary<object, List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>>();
                    d.SetDefaultFunction(y => new List<IProperty<T, IEnumerable<Pair<string, IProperty<T, object>>>>>());
                    d.CacheCaculatedValue = true;
                    return d;
                });
            m_DynamicPropertiesProperty.CacheCaculatedValue = true;

            m_MovedPropertySourceTypes = new ExtendedDictionary<IProperty<T, object>, ExtendedDictionary<object, IProperty<T, object>>>();
            m_MovedPropertySourceTypes.SetDefaultFunction(dummy => new ExtendedDictionary<object, IProperty<T, object>>());
            m_MovedPropertySourceTypes.CacheCaculatedValue = true;

            substructuresOfType = new Dictionary<object, IDictionary<object, string>>(m_TypeEqualityComparer);
            substructuresOfProperty = new Dictionary<object, IDictionary<IProperty<T, object>, string>>(m_TypeEqualityComparer);
        }

        /// <summary>
        /// Adds a property substructure that will be assigned to all properties associated with the given type.
        /// </summary>
        /// <param name="substructureID">Substructure id (has to be added via AddSubstructure)</param>
        /// <param name="type"></param>
        /// <param name="property"></param>
        public void AddContainedProperty(string substructureID, object type, IProperty<T, object> property)
        {
            if (!substructuresSorted.Contains(substructureID))
            {
                throw new ArgumentException("Substructure with ID " + substructureID + " is not defined.",
                                            nameof(substructureID));
            }

            IDictionary<IProperty<T, object>, string> mapping;
            if (!substructuresOfProperty.TryGetValue(type, out mapping))
            {
                mapping = new Dictionary<IProperty<T, object>, string>();
                substructuresOfProperty.Add(type, mapping);
            }
            // Dictionary.Add throws if the property already has a substructure for this type.
            mapping.Add(property, substructureID);
        }

        /// <summary>
        /// Adds a substructure to *this instance.
        /// </summary>
        /// <param name="substructureID">The ID of the substructure. This must be a unique value.</param>
        /// <param name="isDefaultStructure">Iff true, the substructure is the default substructure. All entities that cannot be assigned to a different substructure will be assigned to this substructure instead.</param>
        public void AddSubstructure(string substructureID, bool isDefaultStructure)
        {
            if (substructuresSorted.Contains(substructureID))
            {
                throw new Exception("Substructure with ID " + substructureID + " was already defined.");
            }

            // At most one default substructure is allowed. The empty string stands for none set,
            // so an empty ID marked as default could not be detected later.
            if (isDefaultStructure && defaultSubstructure != String.Empty)
            {
                throw new Exception("Default substructure is already defined (" + defaultSubstructure +
                                    ") and will not be overridden by " + substructureID + ".");
            }

            substructuresSorted.Add(substructureID);
            if (isDefaultStructure)
            {
                defaultSubstructure = substructureID;
            }
        }

        /// <summary>
        /// Returns the string for entities that are not assigned to a different substructure.
        /// </summary>
        public string DefaultSubstructure
        {
            get { return defaultSubstructure; }
        }

        /// <summary>
        /// Returns an ordered collection of substructures.
        /// </summary>
        public IReadOnlyCollection<string> OrderedSubstructures
        {
            get { return substructuresSorted; }
        }

        /// <summary>
        /// Associates a substructure id with the given child type for properies whose ancestor has the topNodeType.
        /// </summary>
        /// <param name="substructureID">Substructure id (has to be added via AddSubstructure)</param>
        /// <param name="topNodeType">The type or property type of the ancestor of containedTypes in a property/entity forest.
        /// For vertical substructures this determines the parent type whose tree can be splitted by the contained types.</param>
        /// <param name="containedTypes">The child types associated with the given string for topNodeType.</param>
        public void AddSubstructureContainedTypes(string substructureID, object topNodeType, IEnumerable<object> containedTypes)
        {
            if (!substructuresSorted.Contains(substructureID))
            {
                throw new ArgumentException("Substructure with ID " + substructureID + " is not defined.",
                                            nameof(substructureID));
            }

            IDictionary<object, string> mapping;
            if (!substructuresOfType.TryGetValue(topNodeType, out mapping))
            {
                mapping = new Dictionary<object, string>(m_TypeEqualityComparer);
                substructuresOfType.Add(topNodeType, mapping);
            }

            // ReSharper disable once PossibleMultipleEnumeration
            foreach (object childType in containedTypes)
            {
                // A later call overwrites the substructure of a child type for the same parent
                // type.
                mapping[childType] = substructureID;
            }
        }

        /// <summary>
        /// Creates a forest that represents the assignment of a given collection of properties to substructures.
        /// Returns an empty collection if no substructures are defined.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="entityForest">Entity forest. Do not modify or dispose this forest as long as the returned property forest is in use.</param>
        /// <returns>Forest representing the forest of properties and a substructure that has the property associated. Empty if no substructures are defined.</returns>
        public IEnumerable<Pair<string, IForest<Pair<T, IForest<IProperty<T, object>>>>>> GetStructuredForest(string view, IForest<T> entityForest)
        {
            var propertiesAndCategories = new PropertiesAndCategoriesForestOfManyEntities<T>(this, view, entityForest);
            var substructuresWithProperties = new HashSet<string>();
            foreach (var entityPropertiesForest in ForestBreadthFirstEnumerable.Create<PropertiesAndCategoriesForestOfOneEntity<T>>(propertiesAndCategories, propertiesAndCategories.TopNodes))
            {
                foreach (var substructure in entityPropertiesForest.Marks())
                {
                    substructuresWithProperties.Add(substructure);
                }
                // The scan stops early once every defined substructure is known to have
                // properties.
                if (substructuresWithProperties.Count == substructuresSorted.Count)
                {
                    break;
                }
            }

            // The output follows the definition order of the substructures, and only substructures
            // with properties are included.
            foreach (var substructure in substructuresSorted.Where(substructuresWithProperties.Contains))
            {
                IForest<Pair<T, IForest<IProperty<T, object>>>> forest = new PropertiesAndCategoriesForestOfManyEntitiesAndTab<T>(this, propertiesAndCategories, substructure);
                yield return FTuple.Get(substructure, forest);
            }
        }

        /// <summary>
        /// Creates a forest with default categories and properties of the given entity with information about substructures:
        /// Marks every entity with the current ancestor in iteration order.
        /// The property manager's type string functor is used to determine the current type of an given entity.
        /// The property manager's substructure maps are used to determine substructures for properties
        /// depending on the type of its ancestor and possibly its own type.
        /// If a property does not belong to a substructure, it is marked with an empty string instead.
        /// </summary>
        /// <param name="view">A View.</param>
        /// <param name="entity">The entity for which properties should be calculated.</param>
        /// <param name="ancestor">The closest ancestor of the given entity.</param>
        public IMarkedForest<IProperty<T, object>, string> GetPropertyForestWithSubstructures(string view, T entity, T ancestor)
        {
            // A null ancestor gives null types, meaning no ancestor.
            IReadOnlyCollection<object> typesOfAncestor = ancestor == null ? null : TypeFunctor(ancestor).ToList();
            return
                new PropertiesAndCategoriesForestOfOneEntity<T>(this, entity, view, typesOfAncestor);
        }

        /// <summary>
        /// Returns true if at least one property type is associated with a substructure.
        /// </summary>
        /// <param name="type">Single property type.</param>
        /// <returns>Returns true if at least one property type is associated with a substructure.</returns>
        internal bool HasPropertyWithNonDefaultSubstructure(object type)
        {
            return substructuresOfProperty.ContainsKey(type);
        }

        /// <summary>
        /// Returns all substructure ids that are associated with at least one property.
        /// </summary>
        /// <param name="type">Single property type.</param>
        /// <returns>All substructure ids that are associated with at least one property.</returns>
        internal IEnumerable<string> GetPossibleNonDefaultPropertySubstructures(object type)
        {
            IDictionary<IProperty<T, object>, string> propertyMapping;
            if (substructuresOfProperty.TryGetValue(type, out propertyMapping))
            {
                foreach (string substructure in propertyMapping.Values)
                {
                    yield return substructure;
                }
            }
        }

        /// <summary>
        /// Returns the type of the substructure in which the given entity should be placed as the value mapped to substructure.
        /// This method may use the given ancestor of the entity if a type is present. Otherwise returns the null object.
        /// </summary>
        /// <param name="type">Single property type, e.g. the type of entity.</param>
        /// <param name="property">Property of entity.</param>
        /// <param name="substructure">Returns a substructure id for the given property.</param>
        /// <returns>Returns true iff at least the given type is associated with a substructure.</returns>
        internal bool TryGetSubstructure(IProperty<T, object> property, object type, out string substructure)
        {
            // type of entity mapped to a substructure
            IDictionary<IProperty<T, object>, string> propertyMapping;
            if (substructuresOfProperty.TryGetValue(type, out propertyMapping))
            {
                return propertyMapping.TryGetValue(property, out substructure);
            }
            substructure = null;
            return false;
        }

        /// <summary>
        /// Returns the type of the substructure in which the given entity should be placed as the value mapped to substructure.
        /// This method may use the given ancestor of the entity if a type is present. Otherwise returns the null object.
        /// </summary>
        /// <param name="childType">Single property type, e.g. the type of entity.</param>
        /// <param name="type">Since 2 Types are necessary to specify the substructure, this type is the parent type.</param>
        /// <param name="substructure">Returns a substructure id for the given type.</param>
        /// <returns>Returns true iff at least the given type is associated with a substructure.</returns>
        internal bool TryGetSubstructure(object childType, object type, out string substructure)
        {
            // type of entity mapped to a substructure
            IDictionary<object, string> typeMapping;
            if (substructuresOfType.TryGetValue(type, out typeMapping))
            {
                return typeMapping.TryGetValue(childType, out substructure);
            }
            substructure = null;
            return false;
        }

        private void AddInterpreterCommandsSubstructures(SimpleInterpreter.SimpleInterpreter simpleInterpreter)
        {
            simpleInterpreter.AddInterpreterFunctor(AddSubstructureCommandName, InterpretAddSubstructure());
            simpleInterpreter.AddInterpreterFunctor(AddSubstructureToTypeCommandName, InterpretAddSubstructureToType());
            simpleInterpreter.AddInterpreterFunctor(AddPropertyToSubstructureCommandName, InterpretAddPropertyToSubstructure());
        }

        private void ClearSubstructures()
        {
            defaultSubstructure = string.Empty;
            substructuresSorted.Clear();
            substructuresOfType.Clear();
            substructuresOfProperty.Clear();
        }

        /// <summary>
        ///  This is the command that is used to add properties of a type to a substructure.
        /// </summary>
        /// <returns></returns>
        private DocumentedCommand InterpretAddPropertyToSubstructure()
        {
            var builder = new DocumentedCommandBuilder(AddPropertyToSubstructureCommandName)
            {
                ShortDescription =
                    "Add properties of a type to a string."
            };
            var getTypeNameFunc = builder.AddArgument<string>("TypeName", "Name of type that contains the properties.");
            var getSubstructureIdFunc = builder.AddArgument<string>("SubstructureId", "ID of the string (has to be defined by AddSubstructure command).");
            var getPropertyTypeNamesFunc = builder.AddMultiArgument<string>("PropertyName", "Name of property that is contained in the string.");
            var getPropertiesFunc = builder.AddMultiRole<IProperty<T, object>>("Property", "Property that is contained in the string.");
            builder.SetReturn<object>("Always returns null");

            builder.CommandFunc = context =>
            {
                var typeName = getTypeNameFunc(context, null);
                var type = m_FindTypeFunctor(typeName);
                if (type == null)
                {
                    throw new ExceptionBase("No type for name", null, typeName);
                }
                var substructureID = getSubstructureIdFunc(context, null);

                // Null entries are skipped; a property that appears twice for the same type throws
                // in AddContainedProperty.
                foreach (var property in getPropertiesFunc(context).Where(p => p != null))
                {
                    AddContainedProperty(substructureID, type, property);
                }

                var propertyTypeNames = getPropertyTypeNamesFunc(context);
                // Property names are ignored entirely when FindPropertyFunctor is not set.
                if (m_FindPropertyFunctor != null)
                {
                    foreach (var propertyName in propertyTypeNames.Where(p => p != null))
                    {
                        var property = m_FindPropertyFunctor(propertyName);
                        if (property == null)
                        {
                            throw new ExceptionBase("No property for name", null, propertyName);
                        }
                        AddContainedProperty(substructureID, type, property);
                    }
                }
                return null;
            };
            return builder.Command;
        }

        /// <summary>
        ///  This is the command that is used to create substructures.
        /// </summary>
        /// <returns></returns>
        private DocumentedCommand InterpretAddSubstructure()
        {
            var builder = new DocumentedCommandBuilder(AddSubstructureCommandName) { ShortDescription = "Defines a substructure. Every substructure has to be intialized once before the assignments." +
                                                                                      "The sorting of the substructure definitions defines their order for calculations." };
            var getSubstructureIdFunc = builder.AddArgument<string>("SubstructureId", "ID of the substructure (has to be unique)");
            var getDefaultFunc = builder.AddArgument<bool>("Default", "Iff true, the substructure is used as default substructure. All entities not assigned to any other string will be assigned to this substructure. When using substructures, exactly one string has to be defined as default.");
            builder.SetReturn<string>("The ID of the created string or null.");

            builder.CommandFunc = context =>
            {
                var substructureID = getSubstructureIdFunc(context, null);
                var isDefault = getDefaultFunc(context, false);
                AddSubstructure(substructureID, isDefault);
                return substructureID;
            };
            return builder.Command;
        }

        /// <summary>
        /// This is the command that is used to add child types of a type to a substructure.
        /// </summary>
        /// <returns></returns>
        private DocumentedCommand InterpretAddSubstructureToType()
        {
            var builder = new DocumentedCommandBuilder(AddSubstructureToTypeCommandName) { ShortDescription = "Add substructures to a type." };
            var getTypeNameFunc = builder.AddArgument<string>("TypeName", "Name of type to which the string instances is added.");
            var getSubstructureIdFunc = builder.AddArgument<string>("SubstructureId", "ID of the substructure (has to be defined by AddSubstructure command).");
            var getChildTypeNamesFunc = builder.AddMultiArgument<string>("ChildTypeName", "Names of types of children that are contained in the substructure.");
            builder.SetReturn<object>("Always returns null");

            builder.CommandFunc = context =>
            {
                var typeName = getTypeNameFunc(context, null);
                var type = m_FindTypeFunctor(typeName);
                if (type == null)
                {
                    throw new ExceptionBase("No type for name", null, typeName);
                }
                var substructureID = getSubstructureIdFunc(context, null);
                var childTypeNames = getChildTypeNamesFunc(context);
                IList<object> childTypes = new List<object>();
                foreach (string name in childTypeNames)
                {
                    var childType = m_FindTypeFunctor(name);
                    if (childType == null)
                    {
                        throw new ExceptionBase("No type for name", null, name);
                    }
                    childTypes.Add(childType);
                }
                // All child type names are resolved before any mapping is written, so one unknown
                // name leaves the mapping unchanged.
                AddSubstructureContainedTypes(substructureID, type, childTypes);
                return null;
            };
            return builder.Command;
        }
        #endregion
    }
}
