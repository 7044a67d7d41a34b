using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    /// <summary>
    /// This class implements a decorator function. All operations use its decorated function
    /// but have the ability to create a transaction at the beginning and finish it afterwards.
    /// </summary>
    /// <typeparam name="T">The type of the function variables.</typeparam>
    /// <typeparam name="R">The type of the function result.</typeparam>
    [ComVisible(false)]
    public class TransactionedFunction<T, R> : DecoratorFunction<T, R>
    {
        /// <summary>
        /// Creates a <see cref="TransactionedFunction&lt;TIn,TOut&gt;" /> or returns <code>null</code> if no function is given.
        /// </summary>
        /// <param name="transactionCreator">A functor invoked at the beginning of any method. The result shall be
        /// a disposable object that will be disposes when method leaves so that transaction will be ended.
        /// </param>
        public static IFunction<T, R> Create(IFunction<T, R> f, Functor<IDisposable> transactionCreator)
        {
            // A null function gives null and no wrapper is built; a null transactionCreator is not
            // checked and fails on the first call.
            if (f == null)
                return null;
            return new TransactionedFunction<T, R>(f, transactionCreator);
        }

        /// <summary>
        /// Constructor of <see cref="TransactionedFunction&lt;TIn,TOut&gt;"/>
        /// </summary>
        /// <param name="transactionCreator">A functor invoked at the beginning of any method. The result shall be
        /// a disposable object that will be disposes when method leaves so that transaction will be ended.
        /// </param>
        public TransactionedFunction(IFunction<T, R> f, Functor<IDisposable> transactionCreator)
            : base(f)
        {
            m_TransactionCreator = transactionCreator;
        }

        /// <summary>
        /// Implements <see cref="IFunction&lt;TIn,TOut&gt;" />.
        /// </summary>
        public override R Apply(T t)
        {
            // The transaction is ended when Apply returns or throws, because the using statement
            // disposes it either way.
            using (m_TransactionCreator())
            {
                return Decorated.Apply(t);
            }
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
            // One transaction covers the whole sequence instead of one per element.
            using (m_TransactionCreator())
            {
                // The decorated Apply may be deferred, so the results are copied into a list
                // inside the using block; otherwise they would be computed after the transaction
                // had ended.
                IEnumerable<R> res = Decorated.Apply(eN);
                List<R> r = new List<R>();
                foreach (R x in res)
                    r.Add(x);
                return r;
            }
        }

        private Functor<IDisposable> m_TransactionCreator;
    }
}
