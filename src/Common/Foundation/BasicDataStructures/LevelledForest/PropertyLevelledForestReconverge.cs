/*
 * Builds a levelled forest over ObjectPool in which child nodes depend only on the objects'
 * property values and not on the path to the parent, so equal nodes reached through different
 * parents lead to the same children. For level n, m_ParentChildCache holds one dictionary that
 * maps Converter of property n to the set of Converter of property n + 1, or to the pool objects
 * themselves at the last level. Each dictionary is built from the whole pool in one pass.
 * m_TopNodes caches the converted property 0 values. Children builds any missing lower levels
 * first so that the list index equals the level, and ReadSetChanged and PropertyChanged drop
 * whatever the change affects.
 */
using System;

using System.Collections.Generic;



using torneTec.Common.Foundation.BasicDataStructures.Containers;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

using torneTec.Common.Foundation.BasicDataStructures.Misc;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;



namespace torneTec.Common.Foundation.BasicDataStructures.LevelledForest

{

    /// <summary>

    /// This class is derived from class PropertyLevelledForestBase. It implements the necessary functionality to create an underlying forest only with the JoinConverter.

    /// This acts like the ChildConverter of class PropertyLevelledForest.

    /// </summary>

    [System.Runtime.InteropServices.ComVisible(false)]

    public class PropertyLevelledForestReconverge<T, R> : PropertyLevelledForestBase<T, R>

    {

        private List<ExtendedDictionary<T, Set<T>>> m_ParentChildCache;

        /// <summary>
        /// An empty set also means the top nodes have not been computed yet; it is filled only when
        /// properties exist.
        /// </summary>
        private Set<T> m_TopNodes;



        /// <summary> 

        /// The constructor.

        /// </summary>

        public PropertyLevelledForestReconverge ()

        {

            m_ParentChildCache = new List<ExtendedDictionary<T, Set<T>>> ();

            m_TopNodes = new Set<T> ();



            DisposeEvent += new VoidFunctor<DisposableBase, EventArgs>(PropertyLevelledForestReconvergeDisposeEvent);

        }



        #region base implementation

        /// <summary>

        /// Returns the top nodes calculated with the ObjectPool and the first converter.

        /// </summary>

        protected override IEnumerable<T> GetTopNodes ()

        {

            if ((ObjectPool == null) || (Converter == null))

            {

                return new EmptyEnumerable<T> ();

            }



            if (!ObjectPool.GetEnumerator ().MoveNext ())

            {

                return new EmptyEnumerable<T> ();

            }





            // The set is reused while it is not empty; ReadSetChanged and a level 0
            // PropertyChanged clear it.
            if (m_TopNodes.Count > 0)

            {

                return m_TopNodes;

            }



            if (PropertyList.Count > 0)

            {

                IFunction<T, R> getter = PropertyList[0].GetterFunction;

                foreach (T obj in ObjectPool)

                {

                    R r = getter.Apply (obj);

                    T convergePoint = Converter (r);



                    m_TopNodes.Add(convergePoint);

                }

            }

            else

            {

                // Without properties the pool objects are the top nodes, and m_TopNodes stays
                // empty.
                return ObjectPool;

            }



            return m_TopNodes;

        }





        /// <summary>

        /// The top nodes and forest are recalculated.

        /// </summary>

        protected override void ReadSetChanged (IReadSet<T> t1, ReadSetChangedEventArgs<T> t2)

        {

            if (m_TopNodes != null)

            {

                m_TopNodes.Clear ();

            }



            if (m_ParentChildCache != null)

            {

                m_ParentChildCache.Clear ();

            }



            RaiseEvent (this, null);

        }



        /// <summary>

        /// The forest is recalculated.

        /// </summary>

        protected override void PropertyChanged (object t1, PropertyChangedEventArgs<T, R> t2, int level)

        {

            // Property n is read by the dictionaries at levels n - 1 and n. If there are fewer
            // than level dictionaries, neither of those is cached, so nothing is dropped.
            if ((level > 0) && (m_ParentChildCache.Count < level))

            {

                return;

            }



            // Drops everything from level - 1 to the end, because dictionaries are found by list
            // index and gaps are not allowed. For example, with Count 3, a change to property 2
            // removes levels 1 and 2 and keeps level 0.
            int min = Math.Max (level - 1, 0);

            m_ParentChildCache.RemoveRange (min, m_ParentChildCache.Count - min);



            if (level == 0)

            {

                // The top nodes are the converted property 0 values, so only a level 0 change
                // affects them.
                m_TopNodes.Clear ();

            }



            RaiseEvent (this, null);

        }





        /// <summary>

        /// The forest is caculated and stored if it don't exist.

        /// </summary>

        public override IEnumerable<T> Children(int level, T t)

        {

            // because the indexing does rely on exceptions:

            if (level < 0)

            {

                throw new System.ArgumentOutOfRangeException ("Index exceeds bounds of node cache", "Parameter: " + level.ToString ());

            }



            if ((ObjectPool == null) || (Converter == null))

            {

                return new EmptyEnumerable<T> ();

            }



            if (m_ParentChildCache.Count > level)

            {

                // A missing key gets an empty set from the default function.
                return m_ParentChildCache[level][t];

            }

            else if (level + 1 > PropertyList.Count)

            {

                // No property exists for this level, so it has no children.
                return new EmptyEnumerable<T> ();

            }



            if ((PropertyList.Count == 0) || !ObjectPool.GetEnumerator ().MoveNext ())

            {

                return new EmptyEnumerable<T> ();

            }



            // Lower levels are built first, so that the cache appended below lands at index level.
            while (m_ParentChildCache.Count < level)
            {
                Children (m_ParentChildCache.Count, t);
            }

            ExtendedDictionary<T, Set<T>> childCache = new ExtendedDictionary<T, Set<T>> ();

            // Every node met during the scan gets a set, and the adds below rely on that set being
            // kept.
            childCache.SetDefaultFunction (delegate (T a) { return new Set<T> (); });

            childCache.CacheCaculatedValue = true;



            IFunction<T, R> getter = PropertyList[level].GetterFunction;

            // At the last level, the pool objects become the leaves under their converted value.
            if ((level + 1 == PropertyList.Count))

            {

                foreach (T obj in ObjectPool)

                {

                    R r = getter.Apply (obj);

                    T convergePoint = Converter (r);



                    childCache[convergePoint].Add (obj);

                }

            }

            else

            {

                IFunction<T, R> getter2 = PropertyList[level + 1].GetterFunction;



                foreach (T obj in ObjectPool)

                {

                    R r1 = getter.Apply (obj);

                    R r2 = getter2.Apply (obj);



                    T convergePoint1 = Converter (r1);

                    T convergePoint2 = Converter (r2);



                    // Example: object a with values x and p and object b with values y and p
                    // convert to X, P and Y, P, giving X: {P} and Y: {P}. P is then a child of
                    // both, and each set keeps no repeats.
                    childCache[convergePoint1].Add (convergePoint2);

                }

            }



            // Appended at the end, which is index level since the lower levels were built above.
            m_ParentChildCache.Add (childCache);

            // t need not occur at this level; an unknown t yields an empty set.
            return childCache[t];

        }





        private void PropertyLevelledForestReconvergeDisposeEvent(DisposableBase t1, EventArgs t2)

        {

            // Disposal empties and then releases both the cached levels and the top nodes.
            if (m_ParentChildCache != null)

            {

                m_ParentChildCache.Clear();

                m_ParentChildCache = null;

            }



            if (m_TopNodes != null)

            {

                m_TopNodes.Clear();

                m_TopNodes = null;

            }

        }



        #endregion base implementation

    }

}
