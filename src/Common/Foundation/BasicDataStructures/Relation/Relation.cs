/*
 * Defines relations between T1 and T2 values whose membership tests return a Bool3 rather than a
 * bool. RelationBase routes pair and sequence queries to one abstract IsIn(t1, t2) and returns
 * null from the optional set and lookup members. InverseRelation wraps another relation and swaps
 * every direction on each call. IndexRelation turns a property's getter function from T2 to T1
 * into a relation from T1 to T2 by building a reverse index on the first query and keeping it
 * current through the property's Changed event. SimpleRelation builds a relation from supplied
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Relation
{
    /// <summary>
    /// Subclasses must implement only IsIn(t1, t2); the other members return null to signal that
    /// the relation cannot enumerate or look up, so callers must check for null.
    /// </summary>
    [ComVisibleAttribute(false)]
    public abstract class RelationBase<T1, T2> : DisposableBase, IRelation<T1, T2>
    {
        public abstract Bool3 IsIn(T1 t1, T2 t2);

        public virtual Bool3 IsIn(Pair<T1, T2> v)
        {
            return IsIn(v.First, v.Second);
        }

        /// <summary>
        /// The check runs lazily as the result is enumerated, giving one answer per input pair in
        /// input order.
        /// </summary>
        public virtual IEnumerable<Bool3> IsIn(IEnumerable<Pair<T1, T2>> eN)
        {
            foreach (Pair<T1, T2> p in eN)
                yield return IsIn(p);
        }

        public virtual IEnumerable<T1> PreSet
        {
            get
            {
                return null;
            }
        }

        public virtual IEnumerable<T2> PostSet
        {
            get
            {
                return null;
            }
        }

        public virtual IEnumerable<T2> GetRelatedForward(T1 t)
        {
            return null;
        }

        public virtual IEnumerable<T1> GetRelatedBackward(T2 t)
        {
            return null;
        }
    }

    /// <summary>
    /// Nothing is copied: every call goes to the wrapped relation at the time of the call, so later
    /// changes to it show through.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class InverseRelation<T1, T2> : RelationBase<T1, T2>,
                                           IRelationExtensionInverseRelation<T1, T2>
    {
        private IRelation<T2, T1> baseRelation;

        public InverseRelation(IRelation<T2, T1> baseRelation)
        {
            this.baseRelation = baseRelation;
        }

        public override IEnumerable<T1> GetRelatedBackward(T2 t)
        {
            return baseRelation.GetRelatedForward(t);
        }

        public override IEnumerable<T2> GetRelatedForward(T1 t)
        {
            return baseRelation.GetRelatedBackward(t);
        }

        public override Bool3 IsIn(T1 t1, T2 t2)
        {
            return baseRelation.IsIn(t2, t1);
        }

        public override IEnumerable<T2> PostSet
        {
            get
            {
                return baseRelation.PreSet;
            }
        }

        public override IEnumerable<T1> PreSet
        {
            get
            {
                return baseRelation.PostSet;
            }
        }

        /// <summary>
        /// Only the reference is dropped; Dispose is not called on the wrapped relation.
        /// </summary>
        public override void Dispose()
        {
            baseRelation = null;
            base.Dispose();
        }

        /// <summary>
        /// Explicit interface member that hands back the wrapped relation, so a caller can reach
        /// the uninverted relation directly.
        /// </summary>
        IRelation<T2, T1> IRelationExtensionInverseRelation<T1,T2>.InverseRelation
        {
            get { return baseRelation; }
        }
    }


    /// <summary>
    /// Relates t1 to t2 when the getter maps t2 to t1; forward lookups need a reverse index, kept
    /// in cache and nullCache.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class IndexRelation<T1, T2> : RelationBase<T1, T2>
    {
        private readonly object lockObject = new object();

        /// <summary>
        /// Also records whether EventHandler is subscribed to Changed: it is set true with the
        /// subscription and false with the unsubscription.
        /// </summary>
        private bool upToDate = false;

        private IProperty<T2, T1> reversedProperty;

        private IFunction<T2, T1> reversedFunction;

        /// <summary>
        /// Holds each domain item with a non-null image; its backward lookup yields all T2 mapping
        /// to a given T1.
        /// </summary>
        private ExtendedDictionaryBiDir<T2, T1> cache;

        private Set<T2> nullCache;

        /// <summary>
        /// Returns null instead of failing when the getter or its domain is missing, because the
        /// index must enumerate the domain.
        /// </summary>
        public static IRelation<T1, T2> Create(IProperty<T2, T1> reversedProperty,
                                               IEqualityComparer<T1> eC1, IEqualityComparer<T2> eC2)
        {
            IFunction<T2, T1> func = reversedProperty.GetterFunction;
            if (func == null)
                return null;
            if (func.PreSet == null)
                return null;
            return new IndexRelation<T1,T2>(reversedProperty, eC1, eC2);
        }

        /// <summary>
        /// The index is not built here but on the first query; eC1 compares T1 values and eC2
        /// compares T2 values.
        /// </summary>
        public IndexRelation(IProperty<T2, T1> reversedProperty,
                             IEqualityComparer<T1> eC1, IEqualityComparer<T2> eC2)
        {
            this.reversedProperty = reversedProperty;
            this.reversedFunction = reversedProperty.GetterFunction;
            cache = new ExtendedDictionaryBiDir<T2, T1>(eC2, eC1);
            nullCache = new Set<T2>(eC2);
        }

        /// <summary>
        /// For example, if Apply(x) returns null, then x is in nullCache and IsIn(null, x) answers
        /// true.
        /// </summary>
        public override Bool3 IsIn(T1 t1, T2 t2)
        {
            lock (lockObject)
            {
                UpdateCache();
                if (t1 == null)
                    return new Bool3(nullCache.IsIn(t2));
                return cache.IsIn(t2, t1);
            }
        }

        /// <summary>
        /// Reads the function directly, without the cache, and always yields exactly one element,
        /// which may be null.
        /// </summary>
        public override IEnumerable<T1> GetRelatedBackward(T2 t)
        {
            yield return reversedFunction.Apply(t);
        }

        /// <summary>
        /// As an iterator, nothing here runs, not even UpdateCache, until enumeration starts; the
        /// loops themselves run outside lockObject.
        /// </summary>
        public override IEnumerable<T2> GetRelatedForward(T1 t)
        {
            UpdateCache();
            if (t == null)
            {
                foreach (T2 nT2 in nullCache)
                    yield return nT2;
            }
            else
            {
                foreach (T2 nT2 in cache.GetRelatedBackward(t))
                    yield return nT2;
            }
        }

        /// <summary>
        /// The function's domain is this relation's PostSet and its range is this relation's
        /// PreSet.
        /// </summary>
        public override IEnumerable<T2> PostSet
        {
            get
            {
                return reversedFunction.PreSet;
            }
        }

        public override IEnumerable<T1> PreSet
        {
            get
            {
                return reversedFunction.PostSet;
            }
        }

        /// <summary>
        /// Items mapping to null live only in nullCache, because the bidirectional dictionary holds
        /// non-null targets; each branch removes the item from the other store, so an item that
        /// changed to or from null leaves its old list.
        /// </summary>
        private void SetCache(T2 t2)
        {
            T1 t1 = reversedFunction.Apply(t2);
            if (t1 != null)
            {
                cache[t2] = t1;
                nullCache.Remove(t2);
            }
            else
            {
                nullCache.Add(t2);
                cache.Remove(t2);
            }
        }

        /// <summary>
        /// Repeated calls do nothing until EventHandler clears upToDate. The exception is thrown
        /// before subscribing, so the state stays unchanged when the domain is missing.
        /// </summary>
        private void UpdateCache()
        {
            lock (lockObject)
            {
                if (upToDate)
                    return;
                IEnumerable<T2> eN = reversedFunction.PreSet;
                if (eN == null)
                    throw new Exception("Function to be reversed does not provide PreSet");
                reversedProperty.Changed += EventHandler;
                upToDate = true;
                foreach (T2 nT2 in eN)
                    SetCache(nT2);
            }
        }

        /// <summary>
        /// A non-null event with a Changed function whose PreSet is enumerable leads to recomputing
        /// just those items, whatever bool the function gives them. Unsubscribing on a clear lets
        /// UpdateCache subscribe again on rebuild without a second subscription.
        /// </summary>
        private void EventHandler(object sender, PropertyChangedEventArgs<T2, T1> eA)
        {
            bool clearIt = true;
            IEnumerable<T2> eN = null;
            if (eA != null)
            {
                IFunction<T2, bool> changed = eA.Changed;
                if (changed != null)
                {
                    eN = changed.PreSet;
                    clearIt = (eN == null);
                }
            }
            // Without a usable list of changed items, the whole index is dropped and rebuilt
            // lazily on the next query. The cache is changed under the same lock as the queries.
            lock (lockObject)
            {
                if (clearIt)
                {
                    upToDate = false;
                    cache.Clear();
                    nullCache.Clear();
                    reversedProperty.Changed -= EventHandler;
                }
                else
                {
                    foreach (T2 nT2 in eN)
                        SetCache(nT2);
                }
            }
        }

        /// <summary>
        /// Unsubscribes and releases the index only when upToDate is set, that is, while the
        /// handler is subscribed.
        /// </summary>
        public override void Dispose()
        {
            lock (lockObject)
            {
                if (upToDate)
                {
                    upToDate = false;
                    reversedProperty.Changed -= EventHandler;
                    reversedProperty = null;
                    reversedFunction = null;
                    cache.Clear();
                    cache = null;
                }
            }
            base.Dispose();
        }
    }

    /// <summary>
    /// Only the forward and membership delegates are required; the backward lookup, PreSet and
    /// PostSet give null until their functors are set.
    /// </summary>
    [ComVisibleAttribute(false)]
    public sealed class SimpleRelation<T1, T2> : RelationBase<T1, T2>
    {
        private readonly Functor<T1, T2, Bool3> fIsIn;

        private readonly Functor<T1, IEnumerable<T2>> fForward;

        private Functor<T2, IEnumerable<T1>> fBackward = null;

        private Functor<IEnumerable<T1>> fPreSet = null;

        private Functor<IEnumerable<T2>> fPostSet = null;

        /// <summary>
        /// The default membership test calls the forward delegate on every check and uses Contains
        /// with default equality; if forward(t1) yields {a, b}, IsIn(t1, b) gives new Bool3(true).
        /// </summary>
        public SimpleRelation(Functor<T1, IEnumerable<T2>> forwardFunctor) : this(forwardFunctor,
            (t1, t2) => new Bool3(forwardFunctor(t1).Contains(t2)))
        {
        }

        public SimpleRelation(Functor<T1, IEnumerable<T2>> forwardFunctor, Functor<T1, T2, Bool3> isInFunctor)
        {
            this.fForward = forwardFunctor;
            this.fIsIn = isInFunctor;
        }

        /// <summary>
        /// These functors may be assigned after construction; their results are computed on each
        /// access and not stored.
        /// </summary>
        public Functor<IEnumerable<T1>> PreSetFunctor
        {
            get { return fPreSet; }
            set { fPreSet = value; }
        }

        public Functor<IEnumerable<T2>> PostSetFunctor
        {
            get { return fPostSet; }
            set { fPostSet = value; }
        }

        public Functor<T2, IEnumerable<T1>> GetRelatedBackwardFunctor
        {
            get { return fBackward; }
            set { fBackward = value; }
        }


        public override Bool3 IsIn(T1 t1, T2 t2)
        {
            return fIsIn(t1, t2);
        }

        public override IEnumerable<T2> GetRelatedForward(T1 t)
        {
            return fForward(t);
        }

        public override IEnumerable<T1> GetRelatedBackward(T2 t)
        {
            if (fBackward == null)
                return null;
            return fBackward(t);
        }

        public override IEnumerable<T1> PreSet
        {
            get
            {
                if (fPreSet == null)
                    return null;
                return fPreSet();
            }
        }

        public override IEnumerable<T2> PostSet
        {
            get
            {
                if (fPostSet == null)
                    return null;
                return fPostSet();
            }
        }
    }
}
