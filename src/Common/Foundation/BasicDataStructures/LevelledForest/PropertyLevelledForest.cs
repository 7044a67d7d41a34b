/*
 * Builds a levelled forest over ObjectPool in which each level groups the pool objects by one
 * property, and the child nodes are made from both the parent node and the next property's value.
 * m_ParentChildCache holds one dictionary per level that maps a node to a pair: First holds the
 * pool objects that fall under the node, and Second holds the child nodes built from them.
 * GetTopNodes fills level 0, and each Children call on a node pushes that node's objects down into
 * level + 1, so levels are built lazily and must be visited from the top down. ReadSetChanged and
 * PropertyChanged drop the cached levels and raise a change event.
 */
using System;

using System.Collections.Generic;



using torneTec.Common.Foundation.BasicDataStructures.Containers;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

using torneTec.Common.Foundation.BasicDataStructures.Misc;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using torneTec.Common.Foundation.FundamentalTypes;





namespace torneTec.Common.Foundation.BasicDataStructures.LevelledForest

{

    /// <summary>

    /// This class is derived from class PropertyLevelledForestBase. It implements the necessary functionality to create an underlying forest only with the ChildConverter.

    /// This acts like the JoinConverter of class PropertyLevelledForestReconverge.

    /// </summary>

    [System.Runtime.InteropServices.ComVisible(false)]

    public class PropertyLevelledForest<T, R> : PropertyLevelledForestBase<T, R>

    {

        /// <summary>
        /// The list index is the level, and a Second set that is still empty marks a node whose
        /// children have not been computed yet.
        /// </summary>
        private List<ExtendedDictionary<T, Pair<Set<T>, Set<T>>>> m_ParentChildCache;

        



        /// <summary>
        /// This starts null, so Children returns nothing until the ChildConverter setter has been
        /// called at least once, even if it is called with null.
        /// </summary>
        private Functor<T, R, T>                m_ChildConverter;

        /// <summary>
        /// Holds one comparer per level; SetDefaultEqualityComparer supplies the comparer for any
        /// level that has not been set explicitly. The level n comparer keys the level n dictionary
        /// and also the Second sets at level n - 1, because those sets hold level n nodes.
        /// </summary>
        private ExtendedDictionary<int, System.Collections.Generic.IEqualityComparer<T>>  m_EqualityComparers;



        /// <summary> 

        /// The constructor.

        /// </summary>

        public PropertyLevelledForest ()

        {

            m_ParentChildCache  = new List<ExtendedDictionary<T, Pair<Set<T>, Set<T>>>> ();

            m_EqualityComparers = new ExtendedDictionary<int, System.Collections.Generic.IEqualityComparer<T>>();



            DisposeEvent += new VoidFunctor<DisposableBase, EventArgs>(PropertyLevelledForestDisposeEvent);

        }



        /// <summary>
        /// Ignores the parent and converts the property value alone, so equal values under
        /// different parents produce equal nodes.
        /// </summary>
        private T ChildConverterDefault (T t, R r)

        {

            return Converter(r);

        }





        public Functor<T, R, T> ChildConverter

        {

            get

            {

                return m_ChildConverter;

            }

            set 

            {

                if (value == null) 

                {

                    // Assigning null selects this default instead of disabling child building.
                    value = ChildConverterDefault;

                }





                m_ChildConverter = value;

                // Cached children were made with the previous converter, so they are invalidated.
                InvalidateCache ();

            }

        }





        /// <summary>

        /// Sets default equality comparer for all levels.

        /// </summary>

        public void SetDefaultEqualityComparer(System.Collections.Generic.IEqualityComparer<T> t)

        {

            // The delegate returns the same comparer for every level that has no explicit entry.
            m_EqualityComparers.SetDefaultFunction((delegate (int a) { return t; }));

        }





        public void SetEqualityComparer(int level, System.Collections.Generic.IEqualityComparer<T> t)

        {

            try

            {

                m_EqualityComparers[level] = t;

            }

            catch (System.ArgumentException ax)

            {

                throw(ax);

            }

        }





        #region base implementation

        



        /// <summary>

        /// Returns the top nodes calculated with the ObjectPool and the first converter.

        /// </summary>

        protected override System.Collections.Generic.IEnumerable<T> GetTopNodes ()

        {

            if ((ObjectPool == null) || (Converter == null))

            {

                return new EmptyEnumerable<T> ();

            }



            if (!ObjectPool.GetEnumerator ().MoveNext ())

            {

                return new EmptyEnumerable<T> ();

            }



            // Without properties there are no groups, so the pool objects themselves are the top
            // nodes and nothing is cached.
            if (PropertyList.Count <= 0)

            {

                return ObjectPool;

            }





            // Level 0 is already built, and its keys are the top nodes.
            if (m_ParentChildCache.Count > 0)

            {

                return m_ParentChildCache[0].Keys;

            }



            IFunction<T, R> getter = PropertyList[0].GetterFunction;

            System.Collections.Generic.IEqualityComparer<T> comparer = m_EqualityComparers[0];

            m_ParentChildCache.Add(new ExtendedDictionary<T, Pair<Set<T>, Set<T>>> (comparer, null));

            // A missing key gets a fresh pair; its Second uses the level 1 comparer because it
            // will hold level 1 nodes.
            m_ParentChildCache[0].SetDefaultFunction (delegate (T a) 

                                                    { 

                                                        Set<T> first = new Set<T> ();

                                                        Set<T> second = new Set<T> (m_EqualityComparers[1]);



                                                        return new Pair<Set<T>, Set<T>> (first, second); 

                                                    });



            // The loop below adds into the pair returned for a new key, so it relies on that pair
            // being kept in the dictionary.
            m_ParentChildCache[0].CacheCaculatedValue = true;



            // Example: objects a, b and c whose property 0 values convert to X, X and Y give key X
            // with First {a, b} and key Y with First {c}.
            foreach (T obj in ObjectPool)

            {

                R r = getter.Apply (obj);

                T convergePoint = Converter (r);



                m_ParentChildCache[0][convergePoint].First.Add (obj);

            }



            return m_ParentChildCache[0].Keys;

        }



        /// <summary>

        /// Recalculates the child first and second.

        /// </summary>

        protected override void ReadSetChanged (IReadSet<T> t1, ReadSetChangedEventArgs<T> t2)

        {

            // The pool has changed, so every grouping is stale; the levels are rebuilt on the next
            // GetTopNodes and Children calls.
            if (m_ParentChildCache != null)

            {

                m_ParentChildCache.Clear ();

            }



            RaiseEvent (this, null);

        }



        /// <summary>

        /// Recalculates the child first and second.

        /// </summary>

        protected override void PropertyChanged (object t1, PropertyChangedEventArgs<T, R> t2, int level)

        {

            // Nothing is cached for this level yet, so there is nothing to drop. For example, with
            // levels 0 and 1 cached (Count 2), a change at level 2 returns here.
            if ((m_ParentChildCache.Count - 1) < level)

            {

                return;

            }



            // The level above the changed one holds nodes computed from this level's property, and a
            // removed level is rebuilt only through the filled Second sets above it, so every cached
            // level down from level 0 is dropped.
            int min = 0;

            m_ParentChildCache.RemoveRange (min, m_ParentChildCache.Count - min);



            RaiseEvent (this, null);

        }





        /// <summary>

        /// Returns chilren of type T with respect to type T.

        /// </summary>

        public override System.Collections.Generic.IEnumerable<T> Children(int level, T _t)

        {

            if ((ObjectPool == null) || (ChildConverter == null))

            {

                return new EmptyEnumerable<T> ();

            }



            if ((PropertyList.Count == 0) || (PropertyList.Count <= level) || !ObjectPool.GetEnumerator ().MoveNext ())

            {

                return new EmptyEnumerable<T> ();

            }



            // At the last property level, the pool objects in First are the leaves. The level must
            // already have been built, by GetTopNodes for level 0 or by Children on the parent
            // level; otherwise the list indexer throws.
            if (level + 1 == PropertyList.Count)

            {

                return m_ParentChildCache[level][_t].First;

            }



            if (m_ParentChildCache[level].ContainsKey (_t))

            {

                IFunction<T, R> getter = PropertyList[level + 1].GetterFunction;

                Pair<Set<T>, Set<T>> firstElement = m_ParentChildCache[level][_t];

                Set<T> first = firstElement.First;

                Set<T> second = firstElement.Second;



                // An empty Second means the children have not been computed, so the node's objects
                // are pushed down only once.
                if (second.Count == 0)

                {

                    foreach (T obj in first)

                    {

                        R r    = getter.Apply (obj);

                        // Example: node X with First {a, b}, whose property level + 1 values give
                        // ChildConverter results P and Q, ends with Second {P, Q} and the level +
                        // 1 entries P: {a} and Q: {b}.
                        T conv = ChildConverter (_t, r);



                        second.Add(conv);

                        // The next-level dictionary is created once and then shared by all parents
                        // at this level, so equal child nodes from different parents merge their
                        // objects.
                        if (m_ParentChildCache.Count <= level + 1)

                        {

                            System.Collections.Generic.IEqualityComparer<T> comparer = m_EqualityComparers[level + 1];



                            m_ParentChildCache.Add(new ExtendedDictionary<T, Pair<Set<T>, Set<T>>>(comparer, null));

                            m_ParentChildCache[level + 1].SetDefaultFunction(delegate (T a)

                                                                              {

                                                                                  Set<T> first2 = new Set<T>();

                                                                                  // This uses the level + 2 comparer, because these
                                                                                  // Second sets hold nodes of that level.
                                                                                  Set<T> second2 = new Set<T>(m_EqualityComparers[level + 2]);



                                                                                  return new Pair<Set<T>, Set<T>>(first2, second2);

                                                                              });



                            m_ParentChildCache[level + 1].CacheCaculatedValue = true;

                        }



                        m_ParentChildCache[level + 1][conv].First.Add(obj);

                    }

                }

            }

            

            // For a node that is not known, the default function supplies an empty pair, so an
            // empty Second is returned.
            return m_ParentChildCache[level][_t].Second;

        }





        private void PropertyLevelledForestDisposeEvent(DisposableBase t1, EventArgs t2)

        {

            // Disposal empties and then releases every cached level.
            if (m_ParentChildCache != null)

            {

                m_ParentChildCache.Clear();

                m_ParentChildCache = null;

            }

        }



        #endregion base implementation

    }

}
