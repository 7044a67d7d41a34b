namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    using torneTec.Common.Foundation.FundamentalTypes;
    using System.Runtime.InteropServices;
 
    /// <summary>
    /// Helper class for distatching function, i.e choosing a function for an argument, delegating the value
    /// extraction and the pre set determination to the selected function
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    [ComVisible(false)]
    public class DispatchingFunction<T, R> : FunctionBase<T, R>
    {
        /// <summary>
        /// Maps each argument to the function that handles it; PostSet is the set of all candidate
        /// functions.
        /// </summary>
        private readonly IFunction<T, IFunction<T, R>> f_Dispatcher;

        /// <summary>
        /// Creates an instance of the dispatcher
        /// </summary>
        /// <param name="f">The function dispatcher</param>
        public DispatchingFunction(Functor<T, IFunction<T, R> > f) :base()
        {
            // Wraps a plain functor so that both constructors store the same interface.
            f_Dispatcher = new SimpleFunction<T, IFunction<T, R>>(f);
        }

        /// <summary>
        /// Creates an instance of the dispatcher
        /// </summary>
        /// <param name="f">The function dispatcher</param>
        public DispatchingFunction(IFunction<T, IFunction<T, R>> f)
            : base()
        {
            f_Dispatcher = f;
        }

        /// <summary>
        /// Applies this dispatching function for an argument
        /// </summary>
        /// <param name="t">Argument</param>
        /// <returns>Dispatched function value</returns>
        public override R Apply(T t)
        {
            IFunction<T, R> theFunction = f_Dispatcher.Apply(t);
            // An argument with no function gets default(R), which cannot be told apart from a
            // genuine default value.
            if (theFunction == null)
                return default(R);
            else
                return theFunction.Apply(t);
        }

        /// <summary>
        /// Applies this dispatching function for the post set of an argument
        /// </summary>
        /// <param name="t">Argument</param>
        /// <returns>Dispatched function post set</returns>
        public override System.Collections.Generic.IEnumerable<R> GetRelatedForward(T t)
        {
            IFunction<T, R> theFunction = f_Dispatcher.Apply(t);
            // Null here means unbounded, so an argument with no function relates to everything.
            if (theFunction == null)
                return null;
            else
                return theFunction.GetRelatedForward(t);
        }

        /// <summary>
        /// Applies the dispatching function for a set of (changed) arguments
        /// </summary>
        /// <param name="eN">The changed arguments</param>
        /// <returns>The function's values</returns>
        public override System.Collections.Generic.IEnumerable<Bool3> IsIn(System.Collections.Generic.IEnumerable<Pair<T, R>> eN)
        {
            // Lazy: the dispatcher runs once per pair as it is enumerated, and each pair may go to
            // a different function.
            foreach (Pair<T, R> theArg in eN)
            {
                IFunction<T, R> theFunction = f_Dispatcher.Apply(theArg.First);
                if (theFunction == null)
                    yield return Bool3.Unknown;
                else
                    yield return theFunction.IsIn(theArg);
            }
        }

        /// <summary>
        /// Applies the dispatching function for partially defined function
        /// </summary>
        /// <param name="v">The changed argument</param>
        /// <returns>The function's value</returns>
        public override Bool3 IsIn(Pair<T, R> v)
        {
            IFunction<T, R> theFunction = f_Dispatcher.Apply(v.First);
            if (theFunction == null)
                return Bool3.Unknown;
            else
                return theFunction.IsIn(v);
        }

        /// <summary>
        /// Applies the dispatching function for partially defined function
        /// </summary>
        /// <param name="t1">The first component</param>
        /// <param name="t2">The second component</param>
        /// <returns>The function's value</returns>
        public override Bool3 IsIn(T t1, R t2)
        {
            IFunction<T, R> theFunction = f_Dispatcher.Apply(t1);
            if (theFunction == null)
                return Bool3.Unknown;
            else
                return theFunction.IsIn(t1, t2);
        }

        /// <summary>
        /// Applies the dispatching function for partially defined function
        /// </summary>
        /// <param name="t">The argument</param>
        /// <returns>Dispatched function post set</returns>
        /// <remarks>
        /// Not implementable for the case that one of all functions returns null
        /// </remarks>
        public override System.Collections.Generic.IEnumerable<T> GetRelatedBackward(R t)
        {
            // A pre-image needs every candidate function, because any of them could map some
            // argument to t.
            System.Collections.Generic.IEnumerable<IFunction<T, R>> functions = f_Dispatcher.PostSet;
            if (functions == null)
                return null;
            System.Collections.Generic.IEnumerable<T> result = System.Linq.Enumerable.Empty<T>();
            foreach (IFunction<T, R> f in functions)
            {
                // An unknown candidate or one unbounded pre-image makes the union unbounded, so
                // null is returned.
                if (f == null)
                    return null;
                System.Collections.Generic.IEnumerable<T> return_f = f.GetRelatedBackward(t);
                if (return_f == null)
                    return null;
                else
                {
                    IFunction<T, R> candidate = f;
                    result = System.Linq.Enumerable.Concat(result,
                        System.Linq.Enumerable.Where(return_f, x => f_Dispatcher.Apply(x) == candidate));
                }
            }
            return result;
        }


    }
}
