/*
 * Keeps a key-to-value map together with a reverse index from each value to the set of keys mapped
 * to it, so lookups work in both directions. Set, Remove and ReverseRemove change both
 * dictionaries together. A lookup of a missing key falls back to an optional default function, and
 * otherwise to default(R). The same state backs the function view (Apply) and the relation view
 * (IsIn, PreSet, PostSet and the related-element queries).
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// A special dictionary that covers a Function and a Relation. Internally, two dictionaries are used
    /// to specify the forward and backward direction. A default function in the forward direction can be
    /// specified that will be used when a key can not be found.
    /// </summary>
    /// <typeparam name="T">Type 1</typeparam>
    /// <typeparam name="R">Type 2</typeparam>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExtendedDictionaryBiDir<T, R> : DisposableBase, IFunction<T, R>, IRelation<T, R>
    {
        private Dictionary<T, R> m_Map;
        /// <summary>
        /// Each key of m_Map is in the set m_Reverse[m_Map[key]]. RemoveReverse drops sets that
        /// become empty, so every stored set holds at least one key.
        /// </summary>
        private Dictionary<R, Set<T>> m_Reverse;
        IFunction<T, R> m_DefaultFct;
        /// <summary>
        /// Kept so that reverse sets created in Set compare keys the same way m_Map does.
        /// </summary>
        IEqualityComparer<T> m_TComparer;

        /// <summary>
        /// Must run before the m_Map entry is overwritten or removed, because it reads the old
        /// value to find the reverse set. It throws when the set did not shrink by exactly one,
        /// which means the two dictionaries disagree.
        /// </summary>
        void RemoveReverse(T t)
        {
            R val;
            if (m_Map.TryGetValue(t, out val))
            {
                Set<T> set = m_Reverse[val];
                long countBefore = set.Count;
                set.Remove(t);
                long countAfter = set.Count;
                if (countAfter + 1 != countBefore)
                    throw new Exception("Reverse direction could not be found");
                if (countAfter == 0)
                    m_Reverse.Remove(val);                
            }
        }

        public IFunction<T, R> DefaultFunction
        {
            get
            {
                return m_DefaultFct;
            }
            set
            {
                m_DefaultFct = value;
            }
        }        

        public ExtendedDictionaryBiDir()
            : this(null, null)
        {

        }

        public ExtendedDictionaryBiDir(IEqualityComparer<T> comparer1, IEqualityComparer<R> comparer2)
        {
            m_TComparer = comparer1;
            m_Map = new Dictionary<T, R>(comparer1);
            m_Reverse = new Dictionary<R, Set<T>>(comparer2);
        }

        public void Clear()
        {
            m_Map.Clear();
            m_Reverse.Clear();
        }

        /// <summary>
        /// A result from the default function is not stored. With {a→1} and no default function,
        /// item(b) returns default(R), for example 0 when R is int.
        /// </summary>
        public R item(T t)
        {
            R ret;
            if (m_Map.TryGetValue(t, out ret))
                return ret;
            IFunction<T, R> d = DefaultFunction;
            if (d != null)
            {
                return d.Apply(t);
            }
            else
                return default(R);
        }

        public R this[T t]
        {
            get
            {
                return item(t);
            }
            set
            {
                Set(t, value);
            }
        }

        /// <summary>
        /// Returns the stored key set itself, so the result reflects later changes to the
        /// dictionary.
        /// </summary>
        public IEnumerable<T> Reverse(R r)
        {
            Set<T> keys;
            if (m_Reverse.TryGetValue(r, out keys))
                return keys;
            else
                return new EmptyEnumerable<T>();
        }

        public IEnumerable<T> Keys
        {
            get
            {
                return m_Map.Keys;
            }
        }

        public bool ContainsKey(T t)
        {
            return m_Map.ContainsKey(t);
        }

        /// <summary>
        /// Example: with {a→1, b→1}, Set(a, 2) first shrinks the set for 1 to {b}, then maps a→2,
        /// then creates the set {a} for 2. It always returns true.
        /// </summary>
        public bool Set(T t, R r)
        {            
            RemoveReverse(t);
            m_Map[t] = r;
            Set<T> keys;
            if (!m_Reverse.TryGetValue(r, out keys))
            {
                keys = new Set<T>(m_TComparer);
                m_Reverse[r] = keys;
            }
            keys.Add(t);
            return true;
        }

        public bool Set(Pair<T, R> p)
        {
            return Set(p.First, p.Second);
        }

        public bool Remove(T t)
        {
            RemoveReverse(t);
            // Returns whether the key was present in m_Map.
            return m_Map.Remove(t);
        }

        public bool ReverseRemove(R r)
        {
            Set<T> set1;
            if (!m_Reverse.TryGetValue(r, out set1))
                return false;
            // The keys are copied first because each Remove shrinks set1 and drops it from
            // m_Reverse once it is empty, which would break an enumeration over set1 itself.
            List<T> delset = new List<T>();
            foreach (T val in set1)
            {
                delset.Add(val);
            }
            foreach (T val in delset)
            {
                Remove(val);
            }
            return true;
        }

        public R Apply(T t)
        {
            return item(t);
        }

        public IEnumerable<R> Apply(IEnumerable<T> eN)
        {
            foreach (T t in eN)
            {
                yield return Apply(t);
            }
        }

        public Bool3 IsIn(T t, R r)
        {
            // Apply includes the default function, so a pair whose key is absent can still test
            // true. A null result matches only a null r.
            return Apply(t) is object ? new Bool3(Apply(t).Equals(r)) : new Bool3(r is null);
        }

        public Bool3 IsIn(Pair<T, R> v)
        {
            return IsIn(v.First, v.Second);
        }

        public IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, R>> eN)
        {
            foreach (Pair<T, R> t in eN)
            {
                yield return IsIn(t);
            }
        }

        public IEnumerable<T> PreSet
        {
            get
            {
                return Keys;
            }
        }

        /// <summary>
        /// Lists only values that have at least one stored key; values produced by the default
        /// function never appear here.
        /// </summary>
        public IEnumerable<R> PostSet
        {
            get
            {
                return m_Reverse.Keys;
            }
        }

        public IEnumerable<R> GetRelatedForward(T t)
        {
            // Yields exactly one element, even for a missing key, where it is the default
            // function's result or default(R).
            yield return Apply(t);
        }

        public IEnumerable<T> GetRelatedBackward(R r)
        {
            return Reverse(r);
        }  

        /// <summary>
        /// Cleans up any resources (native and managed) associated with the current instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // After this, members that use the nulled dictionaries throw NullReferenceException.
            m_DefaultFct = null;
            m_Map = null;
            m_Reverse = null;
        }

    }
}
