/*
 * Turns a single action into an ITransaction whose only real behaviour is to run that action when
 * the transaction ends.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public class DelegatingTransaction : ITransaction
    {
        private readonly VoidFunctor action;
        
        public DelegatingTransaction(VoidFunctor action)
        {
            this.action = action;
        }

        /// <summary>
        /// undoRequested is ignored and nothing happens at begin; no state is kept between begin
        /// and end, so each EndTransaction call runs the action again.
        /// </summary>
        public void BeginTransaction(bool undoRequested)
        {
        }

        /// <summary>
        /// Runs the action and returns null, because no undo information is produced.
        /// </summary>
        public IUndo EndTransaction()
        {
            action();
            return null;
        }

        /// <summary>
        /// Read and write transactions are not provided here and throw NotImplementedException; the
        /// methods are virtual, so a subclass can supply them.
        /// </summary>
        public virtual ITransactionInstance BeginReadTransaction()
        {
            throw new NotImplementedException();
        }

        public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            throw new NotImplementedException();
        }

        public virtual void EndReadTransaction(ITransactionInstance tI)
        {
            throw new NotImplementedException();
        }

        public virtual ITransactionInstance BeginWriteTransaction()
        {
            throw new NotImplementedException();
        }

        public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            throw new NotImplementedException();
        }

        public virtual void EndWriteTransaction(ITransactionInstance tI)
        {
            throw new NotImplementedException();
        }
    }
}
