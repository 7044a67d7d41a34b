using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.BasicDataStructures.RevertableFunction
{
    /// <summary>
    /// A revertable function.
    /// invoking a with functor-like applies it, while calling ReverseApply(r) re-calculates the unique old 'a' to given 'r'.
    /// All computations take place in simple .Net delegates, no expression trees are used.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleRevertableFunction<T, R> : SimpleFunction<T, R>, IRevertableFunction<T, R>
    {
        /// <summary>
        /// The reverse functon.
        /// </summary>
        Functor<R, T> m_ReverseFunctor;
        /// <summary>
        /// The reverse functon.
        /// </summary>
        public Functor<R, T> ReverseFunctor
        {
            get { return m_ReverseFunctor; }
            set { m_ReverseFunctor = value; }
        }
    
        /// <summary>
        /// Creates a new revertable function with the given Functors.
        /// </summary>
        /// <param name="f">The functor to apply in case of the normal invoke-like methods.</param>
        /// <param name="reverse">The functor to apply in case of the ReverseApply methods.</param>
        public SimpleRevertableFunction(Functor<T,R> f, Functor<R,T> reverse)
            : base(f)
        {
            ReverseFunctor = reverse;
        }

        /// <summary>
        /// Reverses the apply function.
        /// </summary>
        public T ReverseApply(R r)
        {
            // The reverse functor is called without a null check; a null ReverseFunctor fails
            // here, not at construction.
            return m_ReverseFunctor(r);
        }

        public IEnumerable<T> ReverseApply(IEnumerable<R> eN)
        {
            {
                // Evaluation is deferred: reversal happens per element while the caller
                // enumerates, and eN is read again on each new enumeration.
                foreach (R r in eN)
                    yield return ReverseApply(r);
            }

            yield break;
        }
    }
}
