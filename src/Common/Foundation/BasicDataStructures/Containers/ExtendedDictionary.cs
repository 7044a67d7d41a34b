/*
 * A dictionary that answers missing keys from a default function instead of failing, and can store
 * the values it computes. The constructor picks the backing map (a ConcurrentDictionary when
 * threadSafe, else a Dictionary) and the default function; the lookup method item then reads the
 * map, calls the default function on a miss and, if caching is on, writes the result back. Apply,
 * the indexer and the IsIn and relation members all go through item, so they see computed values
 * as well as stored ones, while TryGetValue, Count, Keys and the visitors see stored entries only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExtendedDictionary<T, R> : DisposableBase, IFunction<T, R>, IRelation<T, R>
    {
        /// <summary>
        /// Set to null by Dispose; item checks its runtime type to choose between plain and
        /// concurrent caching.
        /// </summary>
        private IDictionary<T, R> m_Map = null;
        private IFunction<T, R> m_DefaultFct = null;
        /// <summary>
        /// When true, a computed default value is stored, so the default function normally runs
        /// once per key.
        /// </summary>
        private bool m_CacheCalculatedValue;

        public static ExtendedDictionary<T, R> Create(IEqualityComparer<T> eC, Functor<T, R> defaultFunctor, bool cacheCalculatedValues, bool threadSafe)
        {
            return new ExtendedDictionary<T, R>(eC, defaultFunctor, cacheCalculatedValues, threadSafe);
        }
        public static ExtendedDictionary<T, R> Create(IEqualityComparer<T> eC, Functor<T, R> defaultFunctor, bool cacheCalculatedValues)
        {
            return Create(eC, defaultFunctor, cacheCalculatedValues, false);
        }
        public IFunction<T, R> DefaultFunction
        {
            get { return m_DefaultFct; }
            set { m_DefaultFct = value; }
        }
        public void SetDefaultFunction(Functor<T, R> f)
        {
            if (f == null)
                this.DefaultFunction = null;
            else
            {
                Function.SimpleFunction<T, R> fct = new Function.SimpleFunction<T, R>(f);
                this.DefaultFunction = fct;
            }
        }
        public void SetDefaultValue(R v)
        {
            // The lambda captures v, so every missing key maps to that same value; this replaces
            // any earlier default function.
            this.SetDefaultFunction(new Functor<T, R>((T a) => { return v; }));
        }
        public bool CacheCaculatedValue
        {
            get { return m_CacheCalculatedValue; }
            set { m_CacheCalculatedValue = value; }
        }
        public ExtendedDictionary()
            : this(null, null, false, false)
        {
        }
        public ExtendedDictionary(IEqualityComparer<T> comparer = null,
                                  Functor<T, R> defaultFunctor = null,
                                  bool cacheCalculatedValue = false,
                                  bool threadSafe = false)
        {
            if (threadSafe)
            {
                // Picks the ConcurrentDictionary constructor by whether a comparer was given.
                this.m_Map = comparer == null ? new System.Collections.Concurrent.ConcurrentDictionary<T, R>() : new System.Collections.Concurrent.ConcurrentDictionary<T, R>(comparer);
            }
            else
            {
                // Dictionary treats a null comparer as the default comparer for T.
                this.m_Map = new Dictionary<T, R>(comparer);
            }
            this.SetDefaultFunction(defaultFunctor);
            this.CacheCaculatedValue = cacheCalculatedValue;
        }
        public void Clear()
        {
            this.m_Map.Clear();
        }
        public bool Set(T t, R r)
        {
            // Indexer assignment adds or overwrites, so Set returns true whether or not the key
            // existed.
            this.m_Map[t] = r;
            return true;
        }
        public bool Set(Pair<T, R> p)
        {
            return this.Set(p.First, p.Second);
        }
        public bool Remove(T t)
        {
            return this.m_Map.Remove(t);
        }
        /// <summary>
        /// Removes the entries whose key satisfies predicate, e.g. values cached for keys that are
        /// no longer valid.
        /// </summary>
        public void RemoveCacheValuesIf(Functor<T, bool> predicate)
        {
            // Keys are copied to a list first because removing entries while enumerating the map's
            // own key collection would throw.
            foreach (T t in new List<T>(this.m_Map.Keys))
            {
                if (predicate(t))
                    this.m_Map.Remove(t);
            }
        }
        /// <summary>
        /// A null key gives default(R) without calling the default function, and an exception from
        /// the lookup also gives default(R). Example with caching on: key 5 absent, default
        /// function x*2, so 10 is computed, stored and returned; the next call finds 10 in the map.
        /// </summary>
        public R item(T t)
        {
            if (t == null) return default(R);
            R r;
            bool added;
            do
            {
                try
                {
                    if (m_Map.TryGetValue(t, out r))
                    {
                        return r;
                    }
                }
                catch
                {
                    return default(R);
                }

                // No default function: the miss returns default(R) and nothing is stored.
                if (m_DefaultFct == null) return default(R);
                r = m_DefaultFct.Apply(t);
                // With caching off the value is not stored, so the default function runs again on
                // every later miss.
                if (!this.CacheCaculatedValue) return r;
                var concurrentMap = this.m_Map as System.Collections.Concurrent.ConcurrentDictionary<T, R>;
                if (concurrentMap == null)
                {
                    this.m_Map[t] = r;
                    return r;
                }
                // TryAdd fails if another thread stored the key first; the loop then reads and
                // returns that stored value, so concurrent callers end up with one cached value
                // even if the function ran more than once.
                added = concurrentMap.TryAdd(t, r);
            }
            while (!added);
            return r;
        }
        public R this[T t]
        {
            get { return this.item(t); }
            set { this.Set(t, value); }
        }
        /// <summary>
        /// Unlike item, this looks only at stored entries and never calls the default function.
        /// </summary>
        public bool TryGetValue(T key, out R v)
        {
            return m_Map.TryGetValue(key, out v);
        }
        /// <summary>
        /// Counts stored entries only, not keys that the default function could answer.
        /// </summary>
        public long Count
        {
            get { return this.m_Map.Count; }
        }
        public IEnumerable<T> Keys
        {
            get { return this.m_Map.Keys; }
        }
        public bool ContainsKey(T t)
        {
            // A null key reports false instead of reaching the map.
            if (t == null) return false;
            return this.m_Map.ContainsKey(t);
        }
        /// <summary>
        /// Stops at the first Visit that returns false and reports false; a null visitor counts as
        /// success.
        /// </summary>
        public bool ApplyVisitorOnKeys(IVisitor<T> visitor)
        {
            if (visitor == null)
                return true;

            foreach (var v in this.m_Map)
            {
                if(!visitor.Visit(v.Key))
                    return false;
            }
            return true;
        }
        public bool ApplyVisitorOnValues(IVisitor<R> visitor)
        {
            if (visitor == null)
                return true;

            foreach (var v in this.m_Map)
            {
                if (!visitor.Visit(v.Value))
                    return false;
            }
            return true;
        }

        public R Apply(T t)
        {
            return this.item(t);
        }
        public IEnumerable<R> Apply(IEnumerable<T> eN)
        {
            foreach (var t in eN)
            {
                yield return this.Apply(t);
            }
        }
        /// <summary>
        /// Compares the value from Apply, so a default-computed value counts as related; Apply runs
        /// twice, and with caching off the default function is called twice. A null result matches
        /// only a null r.
        /// </summary>
        public Bool3 IsIn(T t, R r)
        {
            if (this.Apply(t) == null)
                return new Bool3(r == null);
            else
                return new Bool3(this.Apply(t).Equals(r));
        }
        public Bool3 IsIn(Pair<T, R> v)
        {
            return this.IsIn(v.First, v.Second);
        }
        public IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, R>> eN)
        {
            foreach (var v in eN)
                yield return this.IsIn(v);
        }
        #region IRelationInterface Members

        public IEnumerable<T> PreSet
        {
            get { return this.Keys; }
        }
        public IEnumerable<R> PostSet
        {
            get { return this.m_Map.Values; }
        }
        /// <summary>
        /// Yields exactly one value, which is default(R) for a null key or a miss with no default
        /// function.
        /// </summary>
        public IEnumerable<R> GetRelatedForward(T t)
        {
            yield return this.Apply(t);
        }
        public IEnumerable<T> GetRelatedBackward(R r)
        {
            return null;
        }

        #endregion IRelationInterface Members
        /// <summary>
        /// Clears both references after base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_DefaultFct = null;
            this.m_Map = null;
        }
    }
}
