using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    /// <summary>
    /// Helpers that adapt a function over single elements to one over sequences by using only the
    /// first element.
    /// </summary>
    [ComVisible(false)]
    public static class SeqFunction
    {
        /// <summary>
        /// Creates an instance of <see cref="IFunction"/>with a sequence as its predecessor type that redirects
        /// all apply calls to given <code>baseFunction</code> where the argument is always
        /// the first element of the sequence.
        /// </summary>
        public static IFunction<IEnumerable<T>, R> CreateFromSimpleFunction<T, R>(IFunction<T, R> baseFunction)
        {
            // A null base function yields null rather than a wrapper, so callers must check the
            // result.
            if (baseFunction == null)
                return null;
            // ElementAt(0) throws on an empty sequence when the wrapper is applied, and every
            // element after the first is ignored.
            return new SimpleFunction<IEnumerable<T>, R>((IEnumerable<T> eN) => baseFunction.Apply(eN.ElementAt(0)));
        }

        /// <summary>
        /// Creates an instance of <see cref="IFunction"/>with a sequence as its predecessor type that redirects
        /// all method calls to given <code>baseFunction</code> property setter where the argument is always
        /// the first element of the sequence.
        /// </summary>
        public static IFunction<Pair<IEnumerable<T>, R>, bool> CreateFromSetterFunction<T, R>(IFunction<Pair<T, R>, bool> baseFunction)
        {
            // Same null rule as CreateFromSimpleFunction.
            if (baseFunction == null)
                return null;
            // Only the first element of the sequence is paired with the value; an empty sequence
            // throws when applied.
            return new SimpleFunction<Pair<IEnumerable<T>, R>, bool>((Pair<IEnumerable<T>, R> p) => baseFunction.Apply(FTuple.Get<T, R>(p.First.ElementAt(0), p.Second)));
        }
    }
}
