using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

#pragma warning disable 0067

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    /// <summary>
    /// Functor that maps a <see cref="torneTec.Common.Foundation.FundamentalTypes.Pair&lt;T1,T2&gt;">Pair&lt;T1,T2&gt;</see> to
    /// a <see cref="torneTec.Common.Foundation.FundamentalTypes.Pair&lt;R1,R2&gt;">Pair&lt;R1,R2&gt;</see>
    /// by mapping the First component with a
    /// <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor&lt;T1,R1&gt;">Functor&lt;T1,R1&gt;</see> and the Second
    /// component with a <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor&lt;T2,R2&gt;">Functor&lt;T2,R2&gt;</see>.
    /// </summary>
    /// <typeparam name="T1">First component type of the argument pair.</typeparam>
    /// <typeparam name="R1">First component type of the result pair.</typeparam>
    /// <typeparam name="T2">Second component type of the argument pair.</typeparam>
    /// <typeparam name="R2">Second component type of the result pair.</typeparam>
    [ComVisible(false)]
    public class PairComponentFunctor<T1, R1, T2, R2> : DisposableBase, IFunctor<Pair<T1, T2>, Pair<R1, R2>>
    {
        private Functor<T1, R1> m_F1;
        private Functor<T2, R2> m_F2;

        /// <summary>
        /// Neither functor is checked for null; a null one fails only when Apply runs.
        /// </summary>
        public PairComponentFunctor(Functor<T1, R1> f1, Functor<T2, R2> f2)
        {
            m_F1 = f1;
            m_F2 = f2;
        }

        public Pair<R1, R2> Apply(Pair<T1, T2> p)
        {
            // The First component is mapped before Second, so side effects run in that order. If
            // m_F1 throws, m_F2 is never called.
            R1 first = m_F1(p.First);
            R2 second = m_F2(p.Second);
            return new Pair<R1, R2>(first, second);
        }

        public override void Dispose()
        {
            base.Dispose();

            m_F1 = null;
            m_F2 = null;
        }
    }
}
