/*
 * Abstract ITransaction base in which subclasses supply only the timed read and write begins. The
 * untimed begins are derived from them, and the ends release the instance by disposing it. The
 * undo-style BeginTransaction and EndTransaction throw unless overridden.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public abstract class TransactionBase : ITransaction
    {
        /// <summary>
        /// The wait limit of the untimed begin methods: one day, not an infinite wait.
        /// </summary>
        public static readonly TimeSpan Infinity = new TimeSpan(1, 0, 0, 0, 0);

        #region ITransaction Members
        public virtual void BeginTransaction(bool undoRequested)
        {
            throw new NotImplementedException();
        }

        public virtual IUndo EndTransaction()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Waits at most Infinity (one day) through the subclass's timed begin and turns a false
        /// result into an exception, so callers get either the subclass's instance or an exception.
        /// </summary>
        public virtual ITransactionInstance BeginReadTransaction()
        {
            ITransactionInstance res;
            if (!BeginReadTransaction(Infinity, out res))
            {
                throw new Exception("Read transaction could not begin");
            }
            return res;
        }

        public abstract bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI);

        /// <summary>
        /// Disposes the instance if it implements IDisposable; a null instance, or one that does
        /// not implement it, is left alone, so a subclass that needs more must override.
        /// </summary>
        public virtual void EndReadTransaction(ITransactionInstance tI)
        {
            var obj = tI as IDisposable;
            if (obj != null)
                obj.Dispose();
        }

        public virtual ITransactionInstance BeginWriteTransaction()
        {
            ITransactionInstance res;
            if (!BeginWriteTransaction(Infinity, out res))
            {
                throw new Exception("Write transaction could not begin");
            }
            return res;
        }

        public abstract bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI);

        public virtual void EndWriteTransaction(ITransactionInstance tI)
        {
            var obj = tI as IDisposable;
            if (obj != null)
                obj.Dispose();
        }
        #endregion
    }
}
