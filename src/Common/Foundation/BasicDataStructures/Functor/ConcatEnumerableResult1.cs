/*
 * Collects functors that each map an argument to a sequence; Apply calls them in the order they
 * were added and joins their results into one sequence. Functors are added with AddFunctor after
 * construction. Dispose sets the list to null, so AddFunctor and Apply cannot be used after it.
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
    /// of functors into one enumerable.
    /// </summary>
    /// <typeparam name="T">Argument type of the given functors</typeparam>
    /// <typeparam name="R">Value type of the given functors</typeparam>
    /// <seealso cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunctor&lt;T, System.Collections.Generic.IEnumerable&lt;R&gt;&gt;" />
    /// <seealso cref="System.IDisposable" />
    [ComVisible(false)]
    public class ConcatEnumerableResult1<T, R> : DisposableBase, IFunctor<T, IEnumerable<R>>
    {
        private List<Functor<T, IEnumerable<R>>> m_FctList;

        public void AddFunctor(Functor<T, IEnumerable<R>> fct)
        {
            m_FctList.Add(fct);
        }

        public ConcatEnumerableResult1()
        {
            m_FctList = new List<Functor<T, IEnumerable<R>>>();
        }

        public IEnumerable<R> Apply(T v)
        {
            List<IEnumerable<R>> lres = new List<IEnumerable<R>>();
            // Exceptions thrown by a functor call are swallowed and that functor is skipped; a
            // null result adds nothing. With no functors, or all of them skipped, the joined list
            // is empty.
            foreach (Functor<T, IEnumerable<R>> item in m_FctList)
            {
                try {
                    IEnumerable<R> iE = item(v);
                    if (null != iE) {
                        lres.Add(iE);
                    }
                } catch {
                    continue;
                }
            }
            // The try covers only the functor calls here, so exceptions raised later while the
            // returned sequence is enumerated are not caught.
            return new Enumerable.JoinEnumerables<R>(lres);
        }

        public override void Dispose()
        {
            base.Dispose();

            m_FctList = null;
        }
    }
}
