using System;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

#pragma warning disable 0067

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    /// <summary>
    /// This is the concatenation of two functors f1:T-&gt;M and f2:M-&gt;R.
    /// The joined functor is h:T-&gt;R with h(t) = f2(f1(t)).
    /// </summary>
    /// <typeparam name="T">Type of first functor's argument</typeparam>
    /// <typeparam name="M">Type of first functor's value and second functors argument</typeparam>
    /// <typeparam name="R">Type of second functor's value (returned type)</typeparam>
    [ComVisible(false)]
    public class ConcatFunctors<T, M, R> : DisposableBase, IFunctor<T, R>
    {
        private Functor<T, M> m_F1;
        private Functor<M, R> m_F2;

        /// <summary>
        /// Parameters arrive in the order f2, f1: the second stage comes first. Swapping them at a
        /// call site composes in the wrong order.
        /// </summary>
        public ConcatFunctors(Functor<M, R> f2, Functor<T, M> f1)
        {
            m_F1 = f1;
            m_F2 = f2;
        }

        public R Apply(T t)
        {
            // f1 runs first and its result feeds f2, so h(t) = f2(f1(t)).
            M x = m_F1(t);
            return m_F2(x);
        }

        public override void Dispose()
        {
            base.Dispose();

            m_F1 = null;
            m_F2 = null;
        }
    }
}
