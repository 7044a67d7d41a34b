/*
 * Builds dispatchers that pick an IType for a value of type T by the roles that value carries.
 * Each dispatcher is keyed by T and a name. InitializeRoleBasedDispatcherGenerator stores how
 * roles are tested, RegisterRoleBasedDispatcherFunctorGenerator adds generator factories for role
 * sets, and GenerateRoleBasedDispatcher instantiates them all with one argument set and returns a
 * delegate. The calls must come in that order for each key, because register and generate cast
 * whatever entry the key holds to the per-key data type.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "SuppressMessage is ignored by torneTec XAD converter")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RoleBasedDispatcherGenerator : ITypeServicePoint.IRoleBasedDispatcherGenerator
    {
        /// <summary>
        /// Per-key state, held as object in dispatcherDataDict because the generic parameter
        /// differs between entries. Each factory takes the generation arguments and returns the
        /// functor that is actually dispatched to.
        /// </summary>
        class DispatcherData<T>
        {
            public Functor<IFunction<string, object>, IEqualityComparer<object>> RoleComparerFunctor;
            public Functor<IFunction<string, object>, Functor<T, IEnumerable<object>>> GetRolesFunctor;
            public Functor<IFunction<string, object>, Functor<T, IEnumerable<object>, bool>> HasRolesFunctor;
            public IList<Pair<IEnumerable<object>, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>>>> RegisteredGenerators = new List<Pair<IEnumerable<object>, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>>>>();
        }

        public void InitializeRoleBasedDispatcherGenerator<T>(
            string name
            , Functor<IFunction<string, object>, IEqualityComparer<object>> roleComparerFunctor
            , Functor<IFunction<string, object>, Functor<T, IEnumerable<object>>> getRolesFunctor
            , Functor<IFunction<string, object>, Functor<T, IEnumerable<object>, bool>> hasRolesFunctor
            )
        {
            DispatcherData<T> dispatcherData = new DispatcherData<T>();
            dispatcherData.RoleComparerFunctor = roleComparerFunctor;
            dispatcherData.GetRolesFunctor = getRolesFunctor;
            dispatcherData.HasRolesFunctor = hasRolesFunctor;
            // Assigning by key replaces any earlier entry for the same T and name, which discards
            // the generators registered under it before.
            dispatcherDataDict[FTuple.Get(typeof(T), name)] = dispatcherData;
        }

        public void RegisterRoleBasedDispatcherFunctorGenerator<T>(
            string name
            , IEnumerable<object> roles
            , Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>> f
            )
        {
            DispatcherData<T> dispatcherData = (DispatcherData<T>)dispatcherDataDict[FTuple.Get(typeof(T), name)];
            dispatcherData.RegisteredGenerators.Add(FTuple.Get(roles, f));
        }

        /// <summary>
        /// Keyed by the pair of T and dispatcher name, so the same name can be reused for different
        /// element types without collision.
        /// </summary>
        private ExtendedDictionary<Pair<Type, string>, object> dispatcherDataDict = new ExtendedDictionary<Pair<Type, string>, object>();

        public Functor<T, Functor<T, IType>, IType> GenerateRoleBasedDispatcher<T>(string name, IFunction<string, object> args)
        {
            DispatcherData<T> dispatcherData = (DispatcherData<T>)dispatcherDataDict[FTuple.Get(typeof(T), name)];
            // The role test and all factories run once here, at generation time. Generators
            // registered afterwards never reach a dispatcher that has already been returned.
            Functor<T, IEnumerable<object>, bool> hasRolesFunctor = dispatcherData.HasRolesFunctor.Invoke(args);
            List<Pair<IEnumerable<object>, Functor<T, Functor<T, IType>, IType>>> rolesAndFunctors = new List<Pair<IEnumerable<object>, Functor<T, Functor<T, IType>, IType>>>();
            foreach (Pair<IEnumerable<object>, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>>> p in dispatcherData.RegisteredGenerators)
            {
                rolesAndFunctors.Add(FTuple.Get(p.First, p.Second.Invoke(args)));
            }
            Comparer<int> cmp = Comparer<int>.Default;
            // Sorts by role-set size in descending order so the more specific sets are tried
            // first. For example, with {a, b} and {a} registered, a value holding both roles
            // matches {a, b}. List.Sort is not stable, so sets of equal size may not keep their
            // registration order.
            rolesAndFunctors.Sort(delegate(Pair<IEnumerable<object>, Functor<T, Functor<T, IType>, IType>> p1, Pair<IEnumerable<object>, Functor<T, Functor<T, IType>, IType>> p2) {
                return cmp.Compare(p2.First.Count(), p1.First.Count());
            });
            return delegate(T t, Functor<T, IType> f)
            {
                foreach (Pair<IEnumerable<object>, Functor<T, Functor<T, IType>, IType>> p in rolesAndFunctors)
                {
                    if (hasRolesFunctor.Invoke(t, p.First))
                    {
                        return p.Second.Invoke(t, f);
                    }
                }
                // No role set matched, so the caller's fallback decides, or the empty type is
                // returned when no fallback was given.
                if (f == null)
                {
                    return ITypeServicePoint.emptyType;
                }
                return f.Invoke(t);
            };
        }
    }
}
