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
            // The base read transaction starts only when the lock was obtained within tS.
            if (!rwlock.TryEnterReadLock(tS))
            {
                tI = null;
                return false;
            }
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
        /// Waits up to SetBase.Infinity (24 hours) for the write lock, throws if it is not obtained,
        /// and keeps it until EndTransaction.
        /// </summary>
        public override void BeginTransaction(bool undoRequested)
        {
            if (!rwlock.TryEnterWriteLock(Infinity))
            {
                throw new Exception("Could not open Transaction");
            }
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
            // As with the read lock, the base write transaction starts only when the lock was
            // obtained within tS.
            if (!rwlock.TryEnterWriteLock(tS))
            {
                tI = null;
                return false;
            }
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
