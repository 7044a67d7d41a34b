/*
 * Wraps another ITransaction and forwards every call, argument, out parameter and result to it
 * unchanged, so it can stand in wherever the wrapped transaction is expected.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public class DecoratorTransaction : ITransaction
    {
        #region Constructors
        public DecoratorTransaction( ITransaction decorated)
        {
            Decorated = decorated;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The target is read again on every call, so assigning a new one redirects later calls; a
        /// transaction begun before the swap would then be ended on the new target. With a null
        /// target each forwarding call throws NullReferenceException.
        /// </summary>
        public ITransaction Decorated
        {
            get
            {
                return decorated;
            }
            set
            {
                decorated = value;
            }
        }

        private ITransaction decorated;
        #endregion

        #region ITransaction Members

        public void BeginTransaction(bool undoRequested)
        {
            Decorated.BeginTransaction(undoRequested);
        }

        public IUndo EndTransaction()
        {
            return Decorated.EndTransaction();
        }

        public ITransactionInstance BeginReadTransaction()
        {
            return Decorated.BeginReadTransaction();
        }

        /// <summary>
        /// The timed overloads pass the timeout and the out instance straight through, so both
        /// success and the instance come from the wrapped transaction.
        /// </summary>
        public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return Decorated.BeginReadTransaction(tS, out tI);
        }

        public void EndReadTransaction(ITransactionInstance tI)
        {
            Decorated.EndReadTransaction(tI);

        }

        public ITransactionInstance BeginWriteTransaction()
        {
            return Decorated.BeginWriteTransaction();
        }

        public bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return Decorated.BeginWriteTransaction(tS, out tI);
        }

        public void EndWriteTransaction(ITransactionInstance tI)
        {
            Decorated.EndWriteTransaction(tI);
        }

        #endregion
    }
}
