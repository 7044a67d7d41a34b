/*
 * Adds reader-writer locking to Set<T> by wrapping each transaction in a ReaderWriterLockSlim that
 * allows recursion. Write transactions, plain or undo-recording, hold both the upgradeable read
 * lock and the write lock from Begin until End. Read transactions hold only a read lock, so
 * readers run together but exclude writers. Element calls such as Add or IsIn take no lock
 * themselves. Callers bracket them with a Begin/End pair on the same thread, because the lock must
 * be released by the thread that took it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible(false)]
  public class SafeSet<T> : Set<T>
  {
    readonly ReaderWriterLockSlim rwLock;

    private bool StartWriteTransaction(TimeSpan tS)
    {
      lock (rwLock)
      {
        // The timeout tS applies to each of the two steps separately, so a write attempt can wait
        // up to twice tS in total.
        if (!rwLock.TryEnterUpgradeableReadLock(tS))
        {
          return false;
        }
        if (!rwLock.TryEnterWriteLock(tS))
        {
          // Releases the upgradeable lock taken above, so that a failed attempt leaves nothing
          // held.
          rwLock.ExitUpgradeableReadLock();
          return false;
        }
      }
      return true;
    }

    private void StopWriteTransaction()
    {
      rwLock.ExitWriteLock();
      rwLock.ExitUpgradeableReadLock();
    }

    public SafeSet() : this(null) { }

    public SafeSet(IEqualityComparer<T> comparer)
      : base(comparer)
    {
      rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    }


    public override void BeginTransaction(bool undoRequested)
    {
      if (!StartWriteTransaction(Infinity))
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
        StopWriteTransaction();
      }
    }

    public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      if (!StartWriteTransaction(tS))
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
        StopWriteTransaction();
      }
    }

    public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      if (!rwLock.TryEnterReadLock(tS))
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
        base.EndReadTransaction(tI);
      }
      finally
      {
        rwLock.ExitReadLock();
      }
    }
  }
}
