using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

#pragma warning disable 0067

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    /// <summary>
    /// Wrapper that is an <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunctor&lt;R&gt;">IFunctor&lt;R&gt;</see>.
    /// Functor without arguments that represents the function application
    /// <code>f(a)</code> where <code>f</code> is a
    /// <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor&lt;T,R&gt;">Functor&lt;T,R&gt;</see> and <code>a</code>
    /// is a stored argument, f:T-&gt;R and a:T.
    /// </summary>
    /// <typeparam name="T">Argument type of the stored function.</typeparam>
    /// <typeparam name="R">Result type of the stored function.</typeparam>
    [ComVisible(false)]
    public class Expression1<T, R> : DisposableBase, IFunctor<R>
    {
        /// <summary>
        /// Holds a reference, not a copy. For a reference type, changes to the argument after
        /// construction show up in Apply.
        /// </summary>
        private Functor<T, R> m_Function;
        private T m_Arg;

        /// <summary>
        /// Constructor. Stores a reference to the function and the argument.
        /// </summary>
        /// <param name="f">function to apply.</param>
        /// <param name="arg">argument of the expression.</param>
        public Expression1(Functor<T, R> f, T arg)
        {
            m_Function = f;
            m_Arg = arg;
        }

        /// <summary>
        /// Applies the stored function <code>f</code> to the stored argument <code>a</code>.
        /// </summary>
        /// <returns>the result of the function that was applied to the argument.</returns>
        public R Apply()
        {
            // Runs the function on every call with no caching, so side effects repeat per call.
            return m_Function(m_Arg);
        }

        public override void Dispose()
        {
            base.Dispose();

            m_Function = null;
            // Releases the stored argument so it is no longer kept alive by this object.
            m_Arg = default(T);
        }
    }
}
