using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// Set whose transactions are guarded by a reader/writer lock: read transactions share it, and
    /// write and undo transactions hold it exclusively until the matching End call.
    /// </summary>
    [ComVisible(false)]
    public class TransactionedSet<T> : Set<T>
    {
        /// <summary>
        /// Recursion is allowed so that the thread holding a transaction can begin another nested
        /// one on the same set.
        /// </summary>
        private ReaderWriterLockSlim rwlock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public TransactionedSet(IEqualityComparer<T> comparer) : base(comparer)
        {
        }

        public TransactionedSet() : this(null)
        {
        }

        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            // The result of TryEnterReadLock is not checked, so the base read transaction starts
            // whether or not the lock was obtained within tS.
            rwlock.TryEnterReadLock(tS);
            return base.BeginReadTransaction(tS, out tI);
        }

        public override void EndReadTransaction(ITransactionInstance tI)
        {
            try
            {
                // The base call runs inside try so the read lock is released even when ending the
                // transaction throws.
                base.EndReadTransaction(tI);
            }
            finally
            {
                rwlock.ExitReadLock();
            }
        }

        /// <summary>
        /// Waits without a time limit for the write lock and keeps it until EndTransaction.
        /// </summary>
        public override void BeginTransaction(bool undoRequested)
        {
            rwlock.TryEnterWriteLock(Infinity);
            base.BeginTransaction(undoRequested);
        }

        public override IUndo EndTransaction()
        {
            try
            {
                return base.EndTransaction();
            }
            finally
            {
                // Every BeginTransaction must be paired with EndTransaction on the same thread,
                // because only the thread that holds the write lock can exit it.
                rwlock.ExitWriteLock();
            }
        }

        public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            // As with the read lock, the result is ignored and the base write transaction starts
            // either way.
            rwlock.TryEnterWriteLock(tS);
            return base.BeginWriteTransaction(tS, out tI);
        }

        public override void EndWriteTransaction(ITransactionInstance tI)
        {
            try
            {
                base.EndWriteTransaction(tI);
            }
            finally
            {
                rwlock.ExitWriteLock();
            }
        }
    }
}
