/*
 * Builds steerers from ordered chains of query functors plus four optional logging callbacks.
 * QueryValue walks the chain in the order functors were added and returns the first element of the
 * first non-empty tuple, so earlier functors shadow later ones and a null result means the functor
 * declined. Each static factory assembles such a chain from a different input shape and copies the
 * base steerer's Trace, Info, Warning and Error; all but CombineSteerers also append the base
 * steerer's QueryValue as the last link, making it the fallback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Resources;

using T = System.String;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Containers;



namespace torneTec.Common.Foundation.BasicDataStructures.Steerer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleSteerer: DisposableBase, ISteerer
    {
        #region Class methods

        #region ISteerer Services

        /// <summary>
        /// Assigns the five factories to the matching ISteererServicePoint slots; those slots keep
        /// their earlier values until this runs.
        /// </summary>
        public static void FillISteererServicePoint()
        {
            ISteererServicePoint.CombineSteerersFunctor = CombineSteerers;
            ISteererServicePoint.CreateFromElementsFunctor = CreateFromElements;
            ISteererServicePoint.CreateFromNamedFunctorsFunctor = CreateFromNamedFunctors;
            ISteererServicePoint.CreateFromFunctorsFunctor = CreateFromFunctors;
            ISteererServicePoint.CreateFromComplexFunctorsFunctor = CreateFromComplexFunctors;
        }
            

        /// <summary>
        /// Asks each non-null sub-steerer in enumeration order, passing the outer parent through,
        /// so the first sub-steerer with a non-null answer wins. The base steerer only supplies
        /// logging here and is not consulted for queries. A null sequence returns early with an
        /// empty steerer that has no logging and whose QueryValue always returns null.
        /// </summary>
        public static ISteerer CombineSteerers(ISteerer baseSteerer, IEnumerable<ISteerer> steerers)
        {
            SimpleSteerer steerer = new SimpleSteerer();
            if (steerers == null)
            {
                return steerer;
            }

            foreach (ISteerer subSteerer in steerers)
            {
                if (subSteerer != null)
                {
                    // Copied into a local so each lambda keeps calling its own sub-steerer.
                    ISteerer lSteerer = subSteerer;
                    steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                        {
                            // A null answer becomes a null tuple in AddQueryFunctor, so the chain
                            // moves on to the next sub-steerer.
                            return lSteerer.QueryValue(parentSteerer, name, args);
                        });
                }
            }

            if (baseSteerer != null)
            {
                // The delegates bind the base's three-argument overloads, so the parent given to
                // the new steerer's log methods reaches the base unchanged.
                steerer.TraceFunctor = baseSteerer.Trace;
                steerer.InfoFunctor = baseSteerer.Info;
                steerer.WarningFunctor = baseSteerer.Warning;
                steerer.ErrorFunctor = baseSteerer.Error;
            }

            return steerer;
        }



        /// <summary>
        /// Reads elems as a flat key, value, key, value sequence and answers a query by looking the
        /// name up among the keys. Example: {"a", 1, "b", 2, "c"} stores a→1 and b→2, and the
        /// unpaired trailing "c" is dropped by the break. A repeated key keeps its last value.
        /// </summary>
        public static ISteerer CreateFromElements(ISteerer baseSteerer, IEnumerable elems)
        {
            SimpleSteerer steerer = new SimpleSteerer();

            if (CompareEnumerables.HasAtLeastCountValues(elems, 1))
            {
                ExtendedDictionary<object, object> queryValues = new ExtendedDictionary<object, object>();
                IEnumerator enumerator = elems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object o = enumerator.Current;
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    queryValues[o] = enumerator.Current;
                }

                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                {
                    // An exception from this lookup is swallowed by QueryValue, which then tries
                    // the next functor, here the base steerer.
                    return queryValues[name];
                });
            }

            if (baseSteerer != null)
            {
                steerer.TraceFunctor = baseSteerer.Trace;
                steerer.InfoFunctor = baseSteerer.Info;
                steerer.WarningFunctor = baseSteerer.Warning;
                steerer.ErrorFunctor = baseSteerer.Error;

                // Added after the dictionary functor, so the base steerer answers only names the
                // pairs did not resolve.
                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                {
                    return baseSteerer.QueryValue(parentSteerer, name, args);
                });
            }

            return steerer;
        }



        /// <summary>
        /// Same key, value pairing as CreateFromElements, but each value is a functor called with
        /// the query's parent, name and args. With null or empty elems nothing is built and
        /// baseSteerer itself is returned, which may be null.
        /// </summary>
        public static ISteerer CreateFromNamedFunctors(ISteerer baseSteerer, IEnumerable elems)
        {
            if (elems == null || !CompareEnumerables.HasAtLeastCountValues(elems, 1))
            {
                return baseSteerer;
            }

            SimpleSteerer steerer = new SimpleSteerer();
            {
                ExtendedDictionary<object, Functor<ISteerer, T, ICollection, object>> queryFunctors = new ExtendedDictionary<object, Functor<ISteerer, T, ICollection, object>>();
                IEnumerator enumerator = elems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object o = enumerator.Current;
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    // The cast runs while building, so a value of another type throws here rather
                    // than during a query.
                    queryFunctors[o] = (Functor<ISteerer, T, ICollection, object>)enumerator.Current;
                }

                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                    {
                        Functor<ISteerer, T, ICollection, object> f = queryFunctors[name];
                        // A null functor stored under the name counts as no answer.
                        if (f != null)
                        {
                            return f(parentSteerer, name, args);
                        }

                        return null;
                    });
            }


            if (baseSteerer != null)
            {
                steerer.TraceFunctor = baseSteerer.Trace;
                steerer.InfoFunctor = baseSteerer.Info;
                steerer.WarningFunctor = baseSteerer.Warning;
                steerer.ErrorFunctor = baseSteerer.Error;

                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                {
                    return baseSteerer.QueryValue(parentSteerer, name, args);
                });
            }

            return steerer;
        }



        /// <summary>
        /// Chains the given functors in enumeration order ahead of the base steerer, which serves
        /// as the final fallback.
        /// </summary>
        public static ISteerer CreateFromFunctors(ISteerer baseSteerer, IEnumerable<Functor<ISteerer, T, ICollection, object>> functors)
        {
            SimpleSteerer steerer = new SimpleSteerer();
            if (functors != null)
            {
                foreach (Functor<ISteerer, T, ICollection, object> f in functors)
                {
                    steerer.AddQueryFunctor(f);
                }
            }

            if (baseSteerer != null)
            {
                steerer.TraceFunctor = baseSteerer.Trace;
                steerer.InfoFunctor = baseSteerer.Info;
                steerer.WarningFunctor = baseSteerer.Warning;
                steerer.ErrorFunctor = baseSteerer.Error;
                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                    {
                        return baseSteerer.QueryValue(parentSteerer, name, args);
                    });
            }

            return steerer;
        }



        /// <summary>
        /// Like CreateFromFunctors, but these functors already return tuples and are added without
        /// the object-to-tuple wrapper; a returned tuple with Count 0 counts as no answer.
        /// </summary>
        public static ISteerer CreateFromComplexFunctors(ISteerer baseSteerer, IEnumerable<Functor<ISteerer, T, ICollection, NTuple<object>>> functors)
        {
            SimpleSteerer steerer = new SimpleSteerer();
            if (functors != null)
            {
                foreach (Functor<ISteerer, T, ICollection, NTuple<object>> f in functors)
                {
                    steerer.AddQueryFunctor1(f);
                }
            }

            if (baseSteerer != null)
            {
                steerer.TraceFunctor = baseSteerer.Trace;
                steerer.InfoFunctor = baseSteerer.Info;
                steerer.WarningFunctor = baseSteerer.Warning;
                steerer.ErrorFunctor = baseSteerer.Error;
                steerer.AddQueryFunctor((ISteerer parentSteerer, T name, ICollection args) =>
                {
                    return baseSteerer.QueryValue(parentSteerer, name, args);
                });
            }

            return steerer;
        }
        
        #endregion
        #endregion



        #region Constructors

        /// <summary>
        /// The chain starts empty, so until a functor is added every query returns null.
        /// </summary>
        public SimpleSteerer()
        {
            m_QueryFunctors = new List<Functor<ISteerer, T, ICollection, NTuple<object>>>();
        }

        #endregion


        #region Properties

        /// <summary>
        /// While null, Trace calls have no effect; the other three log properties behave the same
        /// way.
        /// </summary>
        public VoidFunctor<ISteerer, T, object[]> TraceFunctor
        {
            set { m_TraceFunctor = value; }
            get { return m_TraceFunctor; }
        }

        public VoidFunctor<ISteerer, T, object[]> InfoFunctor
        {
            set { m_InfoFunctor = value; }
            get { return m_InfoFunctor; }
        }

        public VoidFunctor<ISteerer, T, object[]> WarningFunctor
        {
            set { m_WarningFunctor = value; }
            get { return m_WarningFunctor; }
        }

        public VoidFunctor<ISteerer, T, object[]> ErrorFunctor
        {
            set { m_ErrorFunctor = value; }
            get { return m_ErrorFunctor; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Appends directly to the chain; every other AddQueryFunctor overload ends here, so this
        /// list's order is the lookup order.
        /// </summary>
        public void AddQueryFunctor1(Functor<ISteerer, T, ICollection, NTuple<object>> f)
        {
            m_QueryFunctors.Add(f);
        }

        public void AddQueryFunctor(Functor<ISteerer, T, ICollection, object> f)
        {
            // Wraps a non-null result in a one-element tuple and maps null to a null tuple, which
            // QueryValue skips, so a functor cannot return null as a real answer.
            AddQueryFunctor1((ISteerer steerer, T name, ICollection args) =>
                {
                    object result = f(steerer, name, args);
                    if (result != null)
                    {
                        return NTuple<object>.Create(result);
                    }
                    return null;
                });
        }


        /// <summary>
        /// Adapts a functor that ignores the arguments; the next two overloads also drop the
        /// parent, or keep only the name.
        /// </summary>
        public void AddQueryFunctor(Functor<ISteerer, T, object> f)
        {
            Functor<ISteerer, T, ICollection, object> lambda = (ISteerer steerer, T name, ICollection args) =>
            {
                return f(steerer, name);
            };

            AddQueryFunctor(lambda);
        }


        public void AddQueryFunctor(Functor<T, ICollection, object> f)
        {
            Functor<ISteerer, T, ICollection, object> lambda = (ISteerer steerer, T name, ICollection args) =>
            {
                return f(name, args);
            };

            AddQueryFunctor(lambda);
        }


        public void AddQueryFunctor(Functor<T, object> f)
        {
            Functor<ISteerer, T, ICollection, object> lambda = (ISteerer steerer, T name, ICollection args) =>
            {
                return f(name);
            };

            AddQueryFunctor(lambda);
        }


        public void Trace(T name, params object[] args)
        {
            Trace(this, name, args);
        }

        public void Trace(ISteerer parentSteerer, T name, params object[] args)
        {
            // Read into a local once so the null check and the call use the same delegate.
            VoidFunctor<ISteerer, T, object[]> f = TraceFunctor;
            if (f != null)
            {
                f(parentSteerer, name, args);
            }
        }


        public void Info(T name, params object[] args)
        {
            Info(this, name, args);
        }

        public void Info(ISteerer parentSteerer, T name, params object[] args)
        {
            VoidFunctor<ISteerer, T, object[]> f = InfoFunctor;
            if (f != null)
            {
                f(parentSteerer, name, args);
            }
        }


        public void Warning(T name, params object[] args)
        {
            Warning(this, name, args);
        }

        public void Warning(ISteerer parentSteerer, T name, params object[] args)
        {
            VoidFunctor<ISteerer, T, object[]> f = WarningFunctor;
            if (f != null)
            {
                f(parentSteerer, name, args);
            }
        }


        public void Error(T name, params object[] args)
        {
            Error(this, name, args);
        }

        public void Error(ISteerer parentSteerer, T name, params object[] args)
        {
            VoidFunctor<ISteerer, T, object[]> f = ErrorFunctor;
            if (f != null)
            {
                f(parentSteerer, name, args);
            }
        }


        /// <summary>
        /// The params array is passed on as the ICollection args, so Query("x", 1, 2) hands the
        /// functors a two-element object array.
        /// </summary>
        public object Query(T name, params object[] args)
        {
            return QueryValue(name, args);
        }


        public object QueryValue(T name, ICollection args)
        {
            return QueryValue(this, name, args);
        }


        /// <summary>
        /// Tries functors in the order added. Example: if the first returns null, the second throws
        /// and the third returns a tuple holding "x", the result is "x". Exceptions from any
        /// functor are discarded and the search continues; if none answers, null is returned.
        /// </summary>
        public object QueryValue(ISteerer parentSteerer, T name, ICollection args)
        {
            foreach (Functor<ISteerer, T, ICollection, NTuple<object>> functor in m_QueryFunctors)
            {
                try
                {
                    NTuple<object> values = functor(parentSteerer, name, args);
                    if (values != null && values.Count > 0)
                    {
                        return values.Value(0);
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        #endregion



        #region Fields


        private VoidFunctor<ISteerer, T, object[]> m_TraceFunctor;
        private VoidFunctor<ISteerer, T, object[]> m_InfoFunctor;
        private VoidFunctor<ISteerer, T, object[]> m_WarningFunctor;
        private VoidFunctor<ISteerer, T, object[]> m_ErrorFunctor;

        /// <summary>
        /// Ordered lookup chain; created in the constructor and only ever appended to.
        /// </summary>
        private List<Functor<ISteerer, T, ICollection, NTuple<object>>> m_QueryFunctors;
        #endregion
    }
}
