/*
 * Wraps another property so that its values and value types are computed once per key and kept in
 * two dictionaries, with a null key held in separate fields. Reads go through GetValue or
 * TypeApply: on a miss the wrapped function is called under the instance lock, and the result is
 * stored only when IsRelevant is unset or says the key is relevant. Change events from the source
 * arrive in PropertyEventHandler, which drops all or only the affected entries and forwards a
 * narrowed event. A second handler drops entries whose relevance changed. Event connection is
 * ensured before a result is cached, and disconnection is requested once both caches are empty.
 */
#region 

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Named by analogy to value-copying atomic type.
    /// This atomic type has an internally cached IProperty.
    /// </summary>
    /// <remarks>
    ///     <para>For the purpose of this type <c>T</c> designates the object type whose properties we want to represent. Type <c>R</c> is the property type.</para>
    ///     <para>Objects of this type represent a property of a type <c>T</c>.</para>
    ///     <para>This class adds caching behaviour to the already feature rich <see cref="SimpleProperty{T,R}"/> type.</para>
    /// </remarks>
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1516:ElementsMustBeSeparatedByBlankLine", Justification = "Better readability.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Better readability.")]
    public partial class CacheProperty<T, R>
        : SimpleProperty<T, R>
    {
        #region factory methods

        /// <summary>
        /// Wraps an existing property, so its getter, type, setter and settable functions become
        /// this instance's cached sources.
        /// </summary>
        public static IProperty<T, R> Create(IProperty<T, R> prop)
        {
            return new CacheProperty<T, R>(prop);
        }

        /// <summary>
        /// Puts the bare function into a SimpleProperty as its getter first, so the result has no
        /// setter or value type function of its own.
        /// </summary>
        public static IProperty<T, R> Create(IFunction<T, R> f)
        {
            return Create(new SimpleProperty<T, R> { GetterFunction = f });
        }

        /// <summary>
        /// Same as the IFunction overload, but the functor is turned into the getter through
        /// SetGetterFunction.
        /// </summary>
        public static IProperty<T, R> Create(Functor<T, R> f)
        {
            SimpleProperty<T, R> result = new SimpleProperty<T, R>();
            result.SetGetterFunction(f);
            return Create(result);
        }

        /// <summary>
        /// Creates a property that combines recursively the values of a property
        /// in the set of parents of the current one.
        /// This is to implement a rule of inheritance.
        /// </summary>
        /// <param name="f">The forest containing the objects in question.</param>
        /// <param name="leafProp">Property to be used to get the values for the leaves.</param>
        /// <param name="combineFunctor">Function to combine values, called with the current value and a function representing the cached results for the parents.</param>
        /// <param name="parents">Forest of parent relations.</param>
        /// <returns>Property with caching and inheritance behaviour.</returns>
        /// <example>
        /// For an example see the class <see cref="PropertyManager{T,R}"/>.
        /// </example>
        public static IProperty<T, R> CreateInheritProperty(IForest<T> f, IProperty<T, R> leafProp, Functor<T, IFunction<T, R>, R> combineFunctor, IForest<T> parents)
        {
            // The raw leaf getter is read here, before wrapping, so leaves are evaluated without
            // going through the cache.
            IFunction<T, R> pF = leafProp.GetterFunction;
            CacheProperty<T, R> cacheProp = new CacheProperty<T, R>(leafProp);
            // This is the caching Apply installed by the constructor, so every parent value that
            // combineFunctor asks for through gF is looked up in, and stored into, the same cache
            // as the result.
            IFunction<T, R> gF = cacheProp.GetterFunction;

            // Replaces the getter taken from leafProp: leaves use the raw leaf getter, and every
            // other node is built by combineFunctor from values it reads through the cached gF.
            Functor<T, R> cachedFunctor =
                delegate (T t)
                {
                    if (f.IsLeaf(t))
                    {
                        return pF.Apply(t);
                    }

                    return combineFunctor(t, gF);
                };

            // Must come after the constructor, because assigning Cached had installed leafProp's
            // getter as the cached function.
            cacheProp.SetCachedFunction(cachedFunctor);
            // With Parents set, any change event from the source clears the whole cache, since an
            // inherited value may depend on any ancestor.
            cacheProp.Parents = parents;

            return cacheProp;
        }

        /// <summary>
        /// Creates a property that combines recursively the values of a property
        /// in the set of parents of the current one.
        /// This is to implement a rule of inheritance.
        /// </summary>
        /// <param name="f">The forest containing the objects in question.</param>
        /// <param name="leafProp">Property to be used to get the values for the leaves.</param>
        /// <param name="revisitedFunctor">Functor called when a revisit is detected.</param>
        /// <param name="combineFunctor">Function to combine values, called with the current value and a function representing the cached results for the parents.</param>
        /// <param name="parents">Forest of parent relations.</param>
        /// <returns>Property with caching and inheritance behaviour.</returns>
        /// <example>
        /// For an example see the class <see cref="PropertyManager{T,R}"/>.
        /// </example>
        public static IProperty<T, R> CreateInheritProperty(IForest<T> f, IProperty<T, R> leafProp, Functor<T, R> revisitedFunctor, Functor<T, IFunction<T, R>, R> combineFunctor, IForest<T> parents)
        {
            // Unlike the other overload, nodes below the top are not read through the cache: only
            // the value for the requested node is stored.
            IFunction<T, R> pF = leafProp.GetterFunction;
            CacheProperty<T, R> cacheProp = new CacheProperty<T, R>(leafProp);

            Functor<T, R> cachedFunctor =
                delegate (T t)
                {
                    if (f.IsLeaf(t))
                    {
                        return pF.Apply(t);
                    }

                    // Declared as null first so the gA delegate below can capture it and call
                    // itself through gF once it is assigned.
                    IFunction<T, R> gF = null;
                    // A fresh set for each top-level evaluation, holding the nodes on the current
                    // recursion path.
                    Set<T> visited = new Set<T>();

                    visited.Add(t);
                    // Recurses without the cache and without a leaf test: each node reached
                    // through gF goes straight to combineFunctor. Example: t has parent p, and p
                    // has parent t. visited is {t}, gF(p) adds p, and gF(t) finds t in the set, so
                    // revisitedFunctor(t) supplies the value instead of recursing forever.
                    Functor<T, R> gA = delegate (T t1)
                    {
                        if (visited.IsIn(t1))
                        {
                            return revisitedFunctor(t1);
                        }

                        // Added before combining, so a cycle back to t1 from any of its ancestors
                        // is detected.
                        visited.Add(t1);

                        try
                        {
                            R r = combineFunctor(t1, gF);

                            return r;
                        }
                        finally
                        {
                            // Removal in finally keeps only the current path in the set, even when
                            // combineFunctor throws. A shared ancestor reached by two separate
                            // routes is therefore not treated as a revisit.
                            visited.Remove(t1);
                        }
                    };

                    // Assigned before the first call, so the recursive calls inside gA see a
                    // non-null gF.
                    gF = new SimpleFunction<T, R>(gA);

                    // The top node is already in visited, so a cycle back to it ends in
                    // revisitedFunctor.
                    return combineFunctor(t, gF);
                };

            cacheProp.SetCachedFunction(cachedFunctor);
            cacheProp.Parents = parents;

            return cacheProp;
        }

        #endregion

        #region constructors/destructor

        /// <summary>
        /// Both dictionaries use eC, and so does the set built for narrowed change events, so all
        /// three agree on which keys are equal. A null eC is passed on as is.
        /// </summary>
        public CacheProperty(IEqualityComparer<T> eC)
        {
            m_Cache = new ExtendedDictionary<T, R>(eC);
            m_TypeCache = new ExtendedDictionary<T, IType>(eC);
            // From here on, reads of the property go through the cache and the wrapped function is
            // only a fallback, so CachedFunction must be set before the first uncached read.
            SetGetterFunction(Apply);
            SetValueTypeFunction(TypeApply);
            this.equalityComparer = eC;
            // The handler is bound to this instance through EventHandlerHelper and kept in a field
            // for the lifetime of the instance.
            m_EventHandler = EventHandlerHelper.Create<object, PropertyChangedEventArgs<T, R>, CacheProperty<T, R>>(PropertyEventHandler, this);
        }

        /// <summary>
        /// Casting null selects the comparer overload rather than the IProperty one.
        /// </summary>
        public CacheProperty()
            : this((IEqualityComparer<T>)null)
        {
        }

        /// <summary>
        /// Chains to the comparer constructor first, so the caches exist before the Cached setter
        /// clears them and binds the functions.
        /// </summary>
        public CacheProperty(IProperty<T, R> cached, IEqualityComparer<T> eC)
            : this(eC)
        {
            Cached = cached;
        }

        /// <summary>
        /// Passes a null comparer through the two-argument constructor.
        /// </summary>
        public CacheProperty(IProperty<T, R> cached)
            : this(cached, null)
        {
            Cached = cached;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Handles change events from the source. It decides, under the instance lock, which cache
        /// entries to drop and what event to pass on, and raises that event only after the lock is
        /// released.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA1801:ReviewUnusedParameters", Justification = "Needs to have this signature.")]
        private static void PropertyEventHandler(object prop, PropertyChangedEventArgs<T, R> eA, CacheProperty<T, R> thisProp)
        {
            bool needEvent = false;
            // Starts as the received event; it is replaced by a narrowed event only when a partial
            // reset builds one.
            PropertyChangedEventArgs<T, R> forwardEvent = eA;

            lock (thisProp.lockObject)
            {
                // Inherited values may depend on any ancestor, so no partial reset is attempted:
                // everything is cleared, and the forwarded event is null, which means a total
                // change.
                if (thisProp.Parents != null)
                {
                    needEvent = true;
                    thisProp.ClearCache(); // total reset ...
                    eA = null;
                    forwardEvent = null;
                }
                else
                {
                    // implicit contract: eA != null
                    SimplePropertyChangedEventArgs<T, R> attenuatedEvent = null;
                    // A null event means everything changed. forwardEvent is already null here, so
                    // the total reset is forwarded.
                    if (eA == null)
                    {
                        needEvent = true;
                        thisProp.ClearCache(); // total reset ...
                    }
                    else
                    {
                        IFunction<T, bool> changed = eA.Changed;
                        // A null Changed function means all values changed. Only the value cache
                        // is cleared here; the type cache is handled by the MetaDataChanged block
                        // below.
                        if (changed == null)
                        {
                            needEvent = true;
                            lock (thisProp.m_Cache)
                            {
                                thisProp.m_HasNullCached = false;
                                thisProp.m_NullCache = default(R);
                                thisProp.m_Cache.Clear();
                            }
                        }
                        else
                        {
                            // partial reset ...
                            ISet<T> changedSet = new HashSet<T>(thisProp.equalityComparer);
                            lock (thisProp.m_Cache)
                            {
                                // Only keys already cached, and the null slot if it holds a value,
                                // are tested. ToArray snapshots them so entries can be removed while
                                // iterating. needEvent stays false if none match.
                                foreach (T t in thisProp.m_Cache.Keys.Where(changed.Apply).ToArray())
                                {
                                    needEvent = true;
                                    thisProp.m_Cache.Remove(t);
                                    changedSet.Add(t);
                                }

                                // The null key is tested only if its slot holds a value. Example:
                                // Changed is true for null and for key "a", and the cache holds
                                // "a" and "b". Then "a" and the null slot are dropped, and
                                // changedSet is {"a", null}.
                                if (thisProp.m_HasNullCached && changed.Apply(default(T)))
                                {
                                    needEvent = true;
                                    thisProp.m_HasNullCached = false;
                                    thisProp.m_NullCache = default(R);
                                    changedSet.Add(default(T));
                                }
                            }

                            // The narrowed event reports only the keys that were cached and
                            // dropped, so listeners are not told about keys this cache never
                            // served.
                            attenuatedEvent = new SimplePropertyChangedEventArgs<T, R>();

                            attenuatedEvent.SetMetaDataChanged(eA.MetaDataChanged);
                            attenuatedEvent.SetAdditionalInformationChanged(eA.AdditionalInformationChanged);

                            // The pre-set is copied into an array once, so the event does not
                            // depend on the source's Changed function after this point.
                            T[] preSet = (changed.PreSet ?? System.Linq.Enumerable.Empty<T>()).ToArray();

                            // The backward functor returns the dropped keys when asked for
                            // removals, and null otherwise.
                            attenuatedEvent.SetChanged(
                                new SimpleFunction<T, bool>(changedSet.Contains)
                                {
                                    PreSetFunctor = () => preSet,
                                    GetRelatedBackwardFunctor =
                                        removed => removed ? changedSet : null
                                });
                        }

                        {
                            // The same partial or total reset for the type cache, driven by
                            // MetaDataChanged instead of Changed.
                            IFunction<T, bool> metaDataChanged = eA.MetaDataChanged;
                            if (metaDataChanged == null)
                            {
                                needEvent = true;
                                lock (thisProp.m_TypeCache)
                                {
                                    thisProp.m_TypeHasNullCached = false;
                                    thisProp.m_TypeNullCache = null;
                                    thisProp.m_TypeCache.Clear();
                                }
                            }
                            else
                            {
                                // partial reset ...
                                ISet<T> changedSet = new HashSet<T>(thisProp.equalityComparer);
                                lock (thisProp.m_TypeCache)
                                {
                                    foreach (T t in thisProp.m_TypeCache.Keys.Where(metaDataChanged.Apply).ToArray())
                                    {
                                        needEvent = true;
                                        thisProp.m_TypeCache.Remove(t);
                                        changedSet.Add(t);
                                    }

                                    if (thisProp.m_TypeHasNullCached && metaDataChanged.Apply(default(T)))
                                    {
                                        needEvent = true;
                                        thisProp.m_TypeHasNullCached = false;
                                        thisProp.m_TypeNullCache = null;
                                        changedSet.Add(default(T));
                                    }
                                }

                                // Reached only when Changed was null, so the new event keeps that
                                // null and still reports a total value change.
                                if (attenuatedEvent == null)
                                {
                                    attenuatedEvent = new SimplePropertyChangedEventArgs<T, R>();
                                    attenuatedEvent.SetChanged(eA.Changed);
                                    attenuatedEvent.SetAdditionalInformationChanged(eA.AdditionalInformationChanged);
                                }

                                T[] preSet = (metaDataChanged.PreSet ?? System.Linq.Enumerable.Empty<T>()).ToArray();

                                attenuatedEvent.SetMetaDataChanged(
                                    new SimpleFunction<T, bool>(changedSet.Contains)
                                    {
                                        PreSetFunctor = () => preSet,
                                        GetRelatedBackwardFunctor =
                                            removed => removed ? changedSet : null
                                    });
                            }

                            // If neither cache was narrowed, the original event is forwarded
                            // unchanged.
                            if (attenuatedEvent != null)
                            {
                                forwardEvent = attenuatedEvent;
                            }
                            
                            // When nothing is cached, including both null slots, disconnection is
                            // requested; GetValue and TypeApply ensure the connection again before
                            // they next cache a value.
                            if ((thisProp.m_Cache == null || thisProp.m_Cache.Count == 0) && (thisProp.m_TypeCache == null || thisProp.m_TypeCache.Count == 0) && !thisProp.m_HasNullCached && !thisProp.m_TypeHasNullCached)
                            {
                                thisProp.EnsureEventsDisconnected();
                            }
                        }
                    }
                }
            }

            // needEvent is ignored here: the raw event goes out whenever IsRelevant is set, even
            // if no cached entry matched. After a Parents reset that event is null.
            if (thisProp.IsRelevant != null)
            {
                //
                // if thisProp.IsRelevant then thisProp is used as a leaf property in
                // some property managers. We must try do a simple forwarding of the
                // received event information, because interested property managers need
                // as much granular information as possible for their caching mechanism.
                //

                thisProp.RaiseEvent(eA);
            }
            else
            {
                // Without IsRelevant, an event is raised only if something was dropped or a total
                // reset happened.
                if (needEvent)
                {
                    thisProp.RaiseEvent(forwardEvent);
                }
            }
        }

        /// <summary>
        /// Handles changes of IsRelevant. Every key whose relevance changed loses its cached value
        /// and type, so the next read evaluates relevance again. No event is raised.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA1801:ReviewUnusedParameters", Justification = "Needs to have this signature.")]
        private static void IsRelevantEventHandler(object prop, PropertyChangedEventArgs<T, bool> eA, CacheProperty<T, R> thisProp)
        {
            lock (thisProp.lockObject)
            {
                // implicit contract: eA != null
                if (eA == null)
                {
                    thisProp.ClearCache(); // total reset ...
                    return;
                }

                // A null Changed function means the relevance of every key may have changed, so
                // both caches are cleared completely.
                IFunction<T, bool> changed = eA.Changed;
                if (changed == null)
                {
                    thisProp.ClearCache(); // total reset ...
                    return;
                }

                // partial reset ...
                lock (thisProp.m_Cache)
                {
                    // The null-key slots are not tested here, so a value cached for a null key
                    // stays until a full reset.
                    foreach (T t in thisProp.m_Cache.Keys.Where(changed.Apply).ToArray())
                    {
                        thisProp.m_Cache.Remove(t);
                    }
                }

                lock (thisProp.m_TypeCache)
                {
                    foreach (T t in thisProp.m_TypeCache.Keys.Where(changed.Apply).ToArray())
                    {
                        thisProp.m_TypeCache.Remove(t);
                    }
                }

                // Unlike the value handler, this check ignores the null slots, so disconnection
                // can be requested while a null-key value is still cached.
                if ((thisProp.m_Cache == null || thisProp.m_Cache.Count == 0) && (thisProp.m_TypeCache == null || thisProp.m_TypeCache.Count == 0))
                {
                    thisProp.EnsureEventsDisconnected();
                }
            }
        }

        #endregion

        #region cache access

        /// <summary>
        /// Clears both dictionaries and both null slots under the instance lock, then requests
        /// disconnection. The lock on lockObject is re-entrant, so the handlers and the Cached
        /// setter can call this while they already hold it.
        /// </summary>
        private void ClearCache()
        {
            lock (this.lockObject)
            {
                lock (this.m_Cache)
                {
                    m_HasNullCached = false;
                    m_NullCache = default(R);
                    m_Cache.Clear();
                }

                lock (this.m_TypeCache)
                {
                    m_TypeHasNullCached = false;
                    m_TypeNullCache = null;
                    m_TypeCache.Clear();
                }

                EnsureEventsDisconnected();
            }
        }

        /// <summary>
        /// Returns true and sets r on a hit. On a miss for a non-null key r is left unchanged; for
        /// a null key r is always overwritten from the slot, even when nothing is cached there.
        /// </summary>
        private bool InCache(T t, ref R r)
        {
            if (t == null)
            {
                r = m_NullCache;
                return m_HasNullCached;
            }

            lock (this.m_Cache)
            {
                if (!m_Cache.ContainsKey(t))
                {
                    return false;
                }

                r = m_Cache[t];
            }

            return true;
        }

        /// <summary>
        /// A null key goes into its own slot; any other key overwrites an earlier entry under the
        /// same key.
        /// </summary>
        private void InsertInCache(T t, R r)
        {
            if (t == null)
            {
                m_NullCache = r;
                m_HasNullCached = true;
            }
            else
            {
                lock (this.m_Cache)
                {
                    m_Cache[t] = r;
                }
            }
        }

        /// <summary>
        /// Same lookup as InCache, for the value-type cache.
        /// </summary>
        private bool InTypeCache(T t, ref IType type)
        {
            if (t == null)
            {
                type = m_TypeNullCache;
                return m_TypeHasNullCached;
            }

            lock (this.m_TypeCache)
            {
                if (!m_TypeCache.ContainsKey(t))
                {
                    return false;
                }

                type = m_TypeCache[t];
            }

            return true;
        }

        /// <summary>
        /// Same as InsertInCache, for the value-type cache.
        /// </summary>
        private void InsertInTypeCache(T t, IType r)
        {
            if (t == null)
            {
                m_TypeNullCache = r;
                m_TypeHasNullCached = true;
            }
            else
            {
                lock (this.m_TypeCache)
                {
                    m_TypeCache[t] = r;
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Assigning this property rebinds every function to the new source, or clears them all
        /// when the value is null.
        /// </summary>
        public IProperty<T, R> Cached
        {
            get
            {
                return m_Cached;
            }

            set
            {
                lock (this.lockObject)
                {
                    // The old function is released and the cache is emptied before the reference
                    // is swapped, so no stale value survives a change of source.
                    CachedFunction = null;
                    ClearCache();
                    // DisposableBase.ReplaceAndReferenceCount handles the swap and reference
                    // counting of the held properties.
                    DisposableBase.ReplaceAndReferenceCount(ref m_Cached, value);

                    if (m_Cached != null)
                    {
                        CachedFunction = m_Cached.GetterFunction;
                        CachedTypeFunction = m_Cached.ValueTypeFunction;

                        // The setter and settable functions are copied only when the new source
                        // has them. Otherwise whatever was set before stays in place.
                        IFunction<Pair<T, R>, bool> cSetter = m_Cached.SetterFunction;
                        if (cSetter != null)
                        {
                            SetterFunction = cSetter;
                        }

                        IFunction<T, Bool3> cSettable = m_Cached.SettableFunction;
                        if (cSettable != null)
                        {
                            SettableFunction = cSettable;
                        }

                        // These delegates read the m_Cached field each time they run, so they
                        // follow the current source rather than the one present at assignment.
                        AdditionalInformationFunctor = delegate (string s)
                        {
                            return m_Cached.AdditionalInformation(s);
                        };
                        SetAdditionalInformationFunctor = delegate (string s, object v)
                        {
                            return m_Cached.SetAdditionalInformation(s, v);
                        };

                        IndividualAdditionalInformationFunction = m_Cached.IndividualAdditionalInformationFunction;
                        IndividualAdditionalInformationSetterFunction = m_Cached.IndividualAdditionalInformationSetterFunction;
                    }
                    else
                    {
                        CachedFunction = null;
                        CachedTypeFunction = null;

                        SetterFunction = null;
                        SettableFunction = null;
                        AdditionalInformationFunctor = null;
                        SetAdditionalInformationFunctor = null;

                        IndividualAdditionalInformationFunction = null;
                        IndividualAdditionalInformationSetterFunction = null;
                    }
                }
            }
        }

        /// <summary>
        /// This is the function called on a cache miss. Replacing it does not clear the cache, so
        /// entries computed by an earlier function stay until the next reset.
        /// </summary>
        public IFunction<T, R> CachedFunction
        {
            get
            {
                return m_CachedFunction;
            }

            set
            {
                DisposableBase.ReplaceAndReferenceCount(ref m_CachedFunction, value);
            }
        }

        /// <summary>
        /// Wraps a plain functor in a SimpleFunction and assigns it through CachedFunction.
        /// </summary>
        public void SetCachedFunction(Functor<T, R> cachedFunctor)
        {
            this.CachedFunction = new SimpleFunction<T, R>(cachedFunctor);
        }

        /// <summary>
        /// When this is null, TypeApply returns null without caching anything.
        /// </summary>
        public IFunction<T, IType> CachedTypeFunction
        {
            get
            {
                return m_TypeCachedFunction;
            }

            set
            {
                DisposableBase.ReplaceAndReferenceCount(ref m_TypeCachedFunction, value);
            }
        }

        public void SetCachedTypeFunction(Functor<T, IType> cachedFunctor)
        {
            this.CachedTypeFunction = new SimpleFunction<T, IType>(cachedFunctor);
        }

        /// <summary>
        /// Gets or sets the forest of parent relations. This forest will be used to establish
        /// inheritance like behaviour. If a value was not explicitly set on a child its value
        /// will be obtained from the recursively combined (as defined by the property manager)
        /// parent's values. If the type is a reference type it is not possible to distinguish
        /// between an explicitly set value and a value obtained by inheritance. This must be taken
        /// into account if cascaded parent forests are used with more then two levels.
        /// </summary>
        /// <value>
        /// The forest of parent relations.
        /// </value>
        public IForest<T> Parents
        {
            get
            {
                return m_Parents;
            }

            set
            {
                DisposableBase.ReplaceAndReferenceCount(ref m_Parents, value);
            }
        }

        /// <summary>
        /// Only one non-null value can be assigned. Assigning null is always accepted, and after
        /// that a non-null value can be set again.
        /// </summary>
        public IProperty<T, bool> IsRelevant
        {
            get
            {
                return isRelevant;
            }

            set
            {
                if (value != null)
                {
                    // The relevance handler delegate is created only on the first non-null
                    // assignment.
                    if(isRelevant == null)
                    {
                        isRelevantEventHandler = EventHandlerHelper.Create<object, PropertyChangedEventArgs<T, bool>, CacheProperty<T, R>>(IsRelevantEventHandler, this);
                    }
                    else
                    {
                        // Thrown before the reference is replaced, so the current relevance
                        // property stays in place.
                        throw new InvalidOperationException("IsRelevant is already set.");
                    }                    
                }

                DisposableBase.ReplaceAndReferenceCount(ref isRelevant, value);
            }
        }

        #endregion

        #region method overrides

        /// <summary>
        /// cacheHit is true only when the value came from the cache. The cache check runs outside
        /// the instance lock; the miss path takes the lock, so uncached evaluations run one at a
        /// time.
        /// </summary>
        public R GetValue(T t, out bool cacheHit)
        {
            cacheHit = true;
            R r = default(R);

            if (!InCache(t, ref r))
            {
                cacheHit = false;
                lock (this.lockObject)
                {
                    // A key for which IsRelevant returns false is computed on every call and never
                    // stored. Example: if IsRelevant is false for key 5, every GetValue(5) calls
                    // the wrapped function and reports cacheHit as false.
                    bool isRelevant = this.isRelevant == null || this.isRelevant.GetterFunction.Apply(t);

                    if (isRelevant)
                    {
                        EnsureEventsConnected();
                    }

                    // Two threads that miss on the same key both evaluate it in turn, and the
                    // later result overwrites the earlier one in the cache.
                    r = m_CachedFunction.Apply(t);

                    if (isRelevant)
                    {
                        InsertInCache(t, r);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Installed as the getter by the constructor, so plain reads of the property also use the
        /// cache.
        /// </summary>
        private R Apply(T t)
        {
            bool cacheHit;
            return GetValue(t, out cacheHit);
        }

        /// <summary>
        /// The value-type counterpart of GetValue: same relevance test, event connection and
        /// caching rule, but it reports no hit flag.
        /// </summary>
        private IType TypeApply(T t)
        {
            if (m_TypeCachedFunction == null)
            {
                return null;
            }

            IType r = null;
            if (!InTypeCache(t, ref r))
            {
                lock (this.lockObject)
                {
                    bool isRelevant = this.isRelevant == null || this.isRelevant.GetterFunction.Apply(t);

                    if (isRelevant)
                    {
                        EnsureEventsConnected();
                    }

                    r = m_TypeCachedFunction.Apply(t);

                    if (isRelevant)
                    {
                        InsertInTypeCache(t, r);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Clears the local cache and passes the reset on to the source and the relevance property
        /// when they derive from PropertyBase, then resets the base class.
        /// </summary>
        public override void ResetEventKnowledge()
        {
            ClearCache();

            PropertyBase<T, R> propBase = m_Cached as PropertyBase<T, R>;
            if (propBase != null)
            {
                propBase.ResetEventKnowledge();
            }

            PropertyBase<T, bool> relev = isRelevant as PropertyBase<T, bool>;
            if (relev != null)
            {
                relev.ResetEventKnowledge();
            }

            base.ResetEventKnowledge();
        }

        /// <summary>
        /// Under the instance lock, disconnects events, releases the source, functions, parents and
        /// relevance property, and drops both caches before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            lock (this.lockObject)
            {
                EnsureEventsDisconnected();
                DisposableBase.ReplaceAndReferenceCount(ref m_Cached, null);
                CachedFunction = null;
                CachedTypeFunction = null;
                Parents = null;
                IsRelevant = null;
                m_Cache = null;
                m_NullCache = default(R);
                m_TypeCache = null;
                m_TypeNullCache = null;
            }

            base.Dispose();
        }

        #region Debug

        /// <summary>
        /// Builds a debug string with the type name around the output of
        /// DebugHelper.AppendDebugInfo.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("CacheProperty(");
            DebugHelper.AppendDebugInfo(this, result, true);
            result.Append(")");

            return result.ToString();
        }

        #endregion Debug

        #endregion

        #region private data

        /// <summary>
        /// Serialises cache misses and event handling. The dictionaries are additionally locked on
        /// themselves, always after this lock when both are held.
        /// </summary>
        private readonly object lockObject = new object();
        private bool m_EventsConnected;
        private IProperty<T, R> m_Cached;
        private IFunction<T, R> m_CachedFunction;
        private IFunction<T, IType> m_TypeCachedFunction;
        private IForest<T> m_Parents;
        private IProperty<T, bool> isRelevant;
        /// <summary>
        /// Values keyed by the comparer given to the constructor. The null key never goes in here.
        /// </summary>
        private ExtendedDictionary<T, R> m_Cache;
        /// <summary>
        /// Tells a cached null-key value apart from an empty slot, since m_NullCache alone may hold
        /// default(R) either way.
        /// </summary>
        private bool m_HasNullCached;
        private R m_NullCache;
        /// <summary>
        /// Value types per key, cleared independently of the value cache when only metadata
        /// changes.
        /// </summary>
        private ExtendedDictionary<T, IType> m_TypeCache;
        private bool m_TypeHasNullCached;
        private IType m_TypeNullCache;
        private readonly IEqualityComparer<T> equalityComparer;
        /// <summary>
        /// Created once in the constructor and bound to this instance, for the source's change
        /// events.
        /// </summary>
        private readonly VoidFunctor<object, PropertyChangedEventArgs<T, R>> m_EventHandler;
        /// <summary>
        /// Created when IsRelevant is first set to a non-null value.
        /// </summary>
        private VoidFunctor<object, PropertyChangedEventArgs<T, bool>> isRelevantEventHandler;

        #endregion
    }
}
