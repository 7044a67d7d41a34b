/*
 * Combines several boolean functions into one that is true when any of them is true, and gathers
 * their backward relations into one sequence. The enumerable or array passed in is kept as given,
 * not copied, and is enumerated again on each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#pragma warning disable 1591

namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    /// <summary>
    /// Function (actually propositional function) that combines the application of several functions.
    /// </summary>
    /// <typeparam name="T">value type of application.</typeparam>
    [ComVisible(false)]
    public sealed class CombinedChangedFunction<T> : FunctionBase<T, bool>
    {
        readonly IEnumerable<IFunction<T, bool>> functions;

        public CombinedChangedFunction(IEnumerable<IFunction<T, bool>> functions)
        {
            this.functions = functions;
        }

        public CombinedChangedFunction(params IFunction<T, bool>[] functions)
        {
            this.functions = functions;
        }

        public override bool Apply(T t)
        {
            foreach (var f in functions)
            {
                // A null entry counts as true and ends the loop at once, as does the first
                // function that returns true, so later functions are not applied; an empty list
                // gives false.
                if (f == null || f.Apply(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null entry, or a null result from any function, makes the whole answer null at once
        /// and drops what was gathered so far. The concatenation is deferred, but each function's
        /// GetRelatedBackward is called here.
        /// </summary>
        public override IEnumerable<T> GetRelatedBackward(bool t)
        {
            IEnumerable<T> result = System.Linq.Enumerable.Empty<T>();

            foreach (var f in functions)
            {
                if (f == null)
                {
                    return null;
                }
                IEnumerable<T> res = f.GetRelatedBackward(t);

                if (res == null)
                {
                    return null;
                }

                result = result.Concat(res);
            }

            return result;
        }
    }
}
