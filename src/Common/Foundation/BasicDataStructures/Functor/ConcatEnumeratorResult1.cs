/*
 * Collects functors that each map an argument to an enumerator; Apply calls them in the order they
 * were added and chains the enumerators they return into one joined enumerator. Functors are added
 * with AddFunctor after construction. Dispose sets the list to null, so AddFunctor and Apply
 * cannot be used after it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    /// <summary>
    /// This class concatenates all enumerator given by the list
    /// of functors.
    /// </summary>
    /// <typeparam name="T">Argument type of the given functors</typeparam>
    /// <typeparam name="R">Value type of the given functors</typeparam>
    /// <seealso cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunctor&lt;T, System.Collections.Generic.IEnumerator&lt;R&gt;&gt;" />
    /// <seealso cref="System.IDisposable" />
    [ComVisible(false)]
    public class ConcatEnumeratorResult1<T, R> : DisposableBase, IFunctor<T, IEnumerator<R>>
    {
        private List<Functor<T, IEnumerator<R>>> m_FctList;

        public void AddFunctor(Functor<T, IEnumerator<R>> fct)
        {
            m_FctList.Add(fct);
        }

        public ConcatEnumeratorResult1()
        {
            m_FctList = new List<Functor<T, IEnumerator<R>>>();
        }

        public IEnumerator<R> Apply(T v)
        {
            JoinEnumerators<R> jE = new JoinEnumerators<R>();
            foreach (Functor<T, IEnumerator<R>> item in m_FctList)
            {
                try {
                    // Each functor is called once per Apply and its enumerator goes to the joiner
                    // unchecked, null included; the catch covers both the call and AddEnumerator,
                    // so a failure in either skips that functor.
                    IEnumerator<R> iE = item(v);
                    jE.AddEnumerator(iE);
                } catch {
                    continue;
                }
            }
            // A new joiner is built on every call.
            return jE;

        }

        public override void Dispose()
        {
            base.Dispose();

            m_FctList = null;
        }
    }
}
