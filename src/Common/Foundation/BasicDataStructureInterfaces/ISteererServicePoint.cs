/*
 * Holds global factory delegates for building ISteerer instances, one slot per style: combining a
 * base steerer with others, building from plain elements, from named functors, from query
 * functors, or from functors returning NTuple results. Each slot is set through its property by
 * other code, and each Create or Combine method returns null while its slot is empty, so callers
 * must handle null. The params overloads only repackage their arguments and forward to the
 * matching method ending in 1. SteererExtensions adds a typed wrapper over ISteerer.Query.
 */
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ISteererServicePoint
    {
        /// <summary>
        /// Null until assigned; the getter and setter read and write this field directly.
        /// </summary>
        private static Functor<ISteerer, IEnumerable<ISteerer>, ISteerer> s_CombineSteerersFunctor = null;
        public static Functor<ISteerer, IEnumerable<ISteerer>, ISteerer> CombineSteerersFunctor
        {
            get { return ISteererServicePoint.s_CombineSteerersFunctor;}
            set { ISteererServicePoint.s_CombineSteerersFunctor = value; }
        }

        /// <summary>
        /// The params array is copied into a new List, so the combiner receives its own list that
        /// later changes to the caller's array do not affect.
        /// </summary>
        public static ISteerer CombineSteerers(ISteerer baseSteerer, params ISteerer[] steerers)
        {
            List<ISteerer> lst = new List<ISteerer>();
            foreach(ISteerer steerer in steerers)
                lst.Add(steerer);
            return ISteererServicePoint.CombineSteerers1(baseSteerer, lst);
        }
        
        public static ISteerer CombineSteerers1(ISteerer baseSteerer, IEnumerable<ISteerer> steerers)
        {
            Functor<ISteerer, IEnumerable<ISteerer>, ISteerer> combineSteerersFunctor = s_CombineSteerersFunctor;
            if (s_CombineSteerersFunctor == null)
                return null;
            // The base steerer and the steerers go to the registered combiner unchanged, and
            // whatever it builds is returned as is.
            return combineSteerersFunctor(baseSteerer, steerers);
        }

        private static Functor<ISteerer, System.Collections.IEnumerable, ISteerer> s_CreateFromElementsFunctor = null;
        public static Functor<ISteerer, System.Collections.IEnumerable, ISteerer> CreateFromElementsFunctor
        {
            get { return ISteererServicePoint.s_CreateFromElementsFunctor;}
            set { ISteererServicePoint.s_CreateFromElementsFunctor = value; }
        }

        /// <summary>
        /// Unlike the other params overloads, the object array is passed on directly, since an
        /// array already is an IEnumerable; no copy is made.
        /// </summary>
        public static ISteerer CreateFromElements(ISteerer baseSteerer, params object[] elems)
        {
            return ISteererServicePoint.CreateFromElements1(baseSteerer, elems);
        }
        
        public static ISteerer CreateFromElements1(ISteerer baseSteerer, System.Collections.IEnumerable elems)
        {
            // Single read of the slot: the null test and the call use the same delegate even if
            // the property is reassigned in between.
            Functor<ISteerer, System.Collections.IEnumerable, ISteerer> createFromElementsFunctor = s_CreateFromElementsFunctor;
            if (createFromElementsFunctor == null)
                return null;
            return createFromElementsFunctor(baseSteerer, elems);
        }

        private static Functor<ISteerer, System.Collections.IEnumerable, ISteerer> s_CreateFromNamedFunctorsFunctor = null;
        public static Functor<ISteerer, System.Collections.IEnumerable, ISteerer> CreateFromNamedFunctorsFunctor
        {
            get { return ISteererServicePoint.s_CreateFromNamedFunctorsFunctor;}
            set { ISteererServicePoint.s_CreateFromNamedFunctorsFunctor = value; }
        }
        
        /// <summary>
        /// Takes the same arguments as CreateFromElements but is served by its own separate slot.
        /// </summary>
        public static ISteerer CreateFromNamedFunctors(ISteerer baseSteerer, params object[] elems)
        {
            return ISteererServicePoint.CreateFromNamedFunctors1(baseSteerer, elems);
        }
        
        public static ISteerer CreateFromNamedFunctors1(ISteerer baseSteerer, System.Collections.IEnumerable elems)
        {
            Functor<ISteerer, System.Collections.IEnumerable, ISteerer> createFromNamedFunctorsFunctor = s_CreateFromNamedFunctorsFunctor;
            if (createFromNamedFunctorsFunctor == null)
                return null;
            return createFromNamedFunctorsFunctor(baseSteerer, elems);
        }

        /// <summary>
        /// Adapts an existing steerer to the query-functor shape used by CreateFromFunctors: the
        /// returned delegate ignores its own ISteerer argument and forwards name and collection to
        /// QueryValue of the captured steerer. Example: FunctorForSteerer(a)(b, "x", c) calls
        /// a.QueryValue("x", c), not b.
        /// </summary>
        public static Functor<ISteerer, string, System.Collections.ICollection, object> FunctorForSteerer(ISteerer steerer)
        {
            return delegate(ISteerer s, string name, System.Collections.ICollection clct) {return steerer.QueryValue(name, clct);};
        }

        /// <summary>
        /// Slot for building from query functors, each mapping a steerer, a name and an argument
        /// collection to an object.
        /// </summary>
        private static Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, object>>, ISteerer> s_CreateFromFunctorsFunctor = null;
        public static Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, object>>, ISteerer> CreateFromFunctorsFunctor
        {
            get { return ISteererServicePoint.s_CreateFromFunctorsFunctor;}
            set { ISteererServicePoint.s_CreateFromFunctorsFunctor = value; }
        }
        
        public static ISteerer CreateFromFunctors(ISteerer baseSteerer, params Functor<ISteerer, string, System.Collections.ICollection, object>[] functors)
        {
            List<Functor<ISteerer, string, System.Collections.ICollection, object>> lst = new List<Functor<ISteerer, string, System.Collections.ICollection, object>>();
            foreach(Functor<ISteerer, string, System.Collections.ICollection, object> functor in functors)
                lst.Add(functor);
            return CreateFromFunctors1(baseSteerer, lst);
        }
        
        public static ISteerer CreateFromFunctors1(ISteerer baseSteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, object>> functors)
        {
            Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, object>>, ISteerer> createFromFunctorsFunctor = s_CreateFromFunctorsFunctor;
            if (createFromFunctorsFunctor == null)
                return null;
            return createFromFunctorsFunctor(baseSteerer, functors);
        }

        /// <summary>
        /// Like the query-functor slot above, but its functors return an NTuple of objects instead
        /// of a single object.
        /// </summary>
        private static Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>>, ISteerer> s_CreateFromComplexFunctorsFunctor = null;
        public static Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>>, ISteerer> CreateFromComplexFunctorsFunctor
        {
            get { return ISteererServicePoint.s_CreateFromComplexFunctorsFunctor;}
            set { ISteererServicePoint.s_CreateFromComplexFunctorsFunctor = value; }
        }
        
        /// <summary>
        /// Copies the params array into a List before forwarding, as CombineSteerers does.
        /// </summary>
        public static ISteerer CreateFromComplexFunctors(ISteerer baseSteerer, params Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>[] functors)
        {
            List<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>> lst = new List<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>>();
            foreach(Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>> functor in functors)
                lst.Add(functor);
            return CreateFromComplexFunctors1(baseSteerer, lst);
        }
        
        public static ISteerer CreateFromComplexFunctors1(ISteerer baseSteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>> functors)
        {
            Functor<ISteerer, IEnumerable<Functor<ISteerer, string, System.Collections.ICollection, NTuple<object>>>, ISteerer> createFromComplexFunctorsFunctor = s_CreateFromComplexFunctorsFunctor;
            if (createFromComplexFunctorsFunctor == null)
                return null;
            return createFromComplexFunctorsFunctor(baseSteerer, functors);
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SteererExtensions
    {
        /// <summary>
        /// Casts the untyped Query result: a result of another type throws InvalidCastException,
        /// and a null result throws NullReferenceException when T is a non-nullable value type.
        /// </summary>
        public static T Query<T>(this ISteerer steerer, string name, params object[] args)
        {
            return (T)steerer.Query(name, args);
        }
    }
}
