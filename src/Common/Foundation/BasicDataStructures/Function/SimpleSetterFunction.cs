using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    ///<summary>
    /// Special implementation of a simple setter function. I returns an emumeration od the parameter set.
    ///</summary>
    [ComVisible(false)]
    public class SimpleSetterFunction<T, R> : SimpleFunction<T, R>
    {
        /// <summary>
        /// Constructor using <see cref="SimpleFunction{T,R}.Functor"/>.
        /// </summary>
        public SimpleSetterFunction(Functor<T, R> f)
            : base(f)
        {
        }

        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Implements <see cref="IFunction&lt;TIn,TOut&gt;" /> for multiple elements.
        /// Uses the function's <see cref="IFunction&lt;TIn,TOut&gt;.Apply" /> operation.
        /// May be overridden for more specific implementation of the multiple element function.
        /// </summary>
        public override IEnumerable<R> Apply(IEnumerable<T> eN)
        // ReSharper restore InconsistentNaming
        {
            // Unlike the deferred base version, all elements are mapped at once, so each Apply
            // call runs exactly once and the list can be enumerated again without repeating the
            // calls.
            List<R> res = new List<R>();
            foreach (T t in eN)
                res.Add(Apply(t));
            return res;
        }
    }

}
