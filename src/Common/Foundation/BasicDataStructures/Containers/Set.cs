/*
 * Implements a set on a Dictionary that maps each element to itself, plus the abstract SetBase
 * that gives any such set undo recording and transaction hooks. Public Add, Remove, Toggle and
 * Clear call storage helpers that a subclass supplies. While a recording is open, they log each
 * real change as a small undo object. BeginTransaction(true) opens the recording, and
 * EndTransaction hands it back as an IUndo and closes it. Undo replays the log backwards through
 * the public methods, and Redo replays it forwards. The read and write transaction methods here do
 * no locking and always succeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible(false)]
  public class Set<T> : SetBase<T>
  {
    /// <summary>
    /// Each element is both key and value, so the value holds the instance actually stored. Lookups
    /// use the comparer given to the constructor, or the default comparer when that is null.
    /// </summary>
    Dictionary<T, T> m_Set;
    private Dictionary<T, T> SetImpl { get { return m_Set; } }

    public Set() : this(null) { }

    public Set(IEqualityComparer<T> comparer)
    {
      m_Set = new Dictionary<T, T>(comparer);
    }

    public override long Count
    {
      get
      {
        return m_Set.Count;
      }
    }

    /// <summary>
    /// When the key is already present, Dictionary's indexer keeps the existing key, so the element
    /// is removed first to make both key and value the new instance. An add is logged even when an
    /// equal element was already stored.
    /// </summary>
    public override void ForceAdd(T t)
    {
      SetImpl.Remove(t);
      SetImpl[t] = t;
      if (RecordChanges != null)
      {
        RecordChanges.Add(new RecordChangesImpl.ChangeAdd(t));
      }
    }

    public override IEnumerator<T> GetEnumerator()
    {
      return m_Set.Keys.GetEnumerator();
    }

    public override bool IsIn(T t)
    {
      return SetImpl.ContainsKey(t);
    }

    /// <summary>
    /// When an equal element is stored, t is replaced by the stored instance, so a caller can swap
    /// an equal copy for the one the set holds. On false, t is left unchanged.
    /// </summary>
    public override bool IsIn(ref T t)
    {
      T internT = default(T);
      if (SetImpl.TryGetValue(t, out internT))
      {
        t = internT;
        return true;
      }
      return false;
    }

    public override void ClearHelper()
    {
      SetImpl.Clear();
    }

    /// <summary>
    /// Helpers change storage only and log nothing. They return whether the set changed, and the
    /// public methods use that to decide whether to log.
    /// </summary>
    public override bool AddHelper(T t)
    {
      if (SetImpl.ContainsKey(t))
      {
        return false;
      }
      SetImpl[t] = t;
      return true;
    }

    public override bool RemoveHelper(T t)
    {
      if (!SetImpl.ContainsKey(t))
      {
        return false;
      }
      SetImpl.Remove(t);
      return true;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("Set<");
      sb.Append(typeof(T).ToString());
      sb.Append(">");
      sb.Append("(");
      sb.Append(Count);
      sb.Append(" Elements");
      sb.Append(")");
      return sb.ToString();
    }
  }

  [ComVisible(false)]
  public abstract class SetBase<T> : BasicReadSet<T>, IChangeSet<T>, ITransaction
  {
    /// <summary>
    /// This is the timeout used by the overloads without a TimeSpan, 24 hours. As a static field of
    /// a generic class, it is shared by every SetBase with the same T.
    /// </summary>
    public static TimeSpan Infinity = new TimeSpan(24, 0, 0); 

    /// <summary>
    /// Holds the undo log of one transaction, with operations kept in the order they happened. Each
    /// entry knows how to apply and reverse itself on the set through the public methods.
    /// </summary>
    protected class RecordChangesImpl : DisposableBase, IUndo
    {
      SetBase<T> m_Set;
      List<ISetUndo> m_Operations;

      public RecordChangesImpl(SetBase<T> set)
      {
        m_Set = set;
        m_Operations = new List<ISetUndo>();
      }

      public void Add(ISetUndo sU)
      {
        m_Operations.Add(sU);
      }

      public class ChangeAdd : ISetUndo
      {
        T m_Value;

        public ChangeAdd(T t)
        {
          m_Value = t;
        }

        public bool Undo(SetBase<T> set)
        {
          set.Remove(m_Value);
          return true;
        }

        public bool Redo(SetBase<T> set)
        {
          set.Add(m_Value);
          return true;
        }
      }

      public class ChangeRemove : ISetUndo
      {
        T m_Value;

        public ChangeRemove(T t)
        {
          m_Value = t;
        }

        public bool Undo(SetBase<T> set)
        {
          set.Add(m_Value);
          return true;
        }

        public bool Redo(SetBase<T> set)
        {
          set.Remove(m_Value);
          return true;
        }
      }

      public class ChangeClear : ISetUndo
      {
        private List<T> m_Values;

        /// <summary>
        /// The values are copied when the entry is built, and Clear builds it before clearing, so
        /// the copy holds exactly the contents that Undo adds back.
        /// </summary>
        public ChangeClear(IEnumerable<T> values)
        {
          m_Values = new List<T>(values);
        }

        public bool Undo(SetBase<T> set)
        {
          foreach (T t in m_Values)
            set.Add(t);
          return true;
        }

        public bool Redo(SetBase<T> set)
        {
          set.Clear();
          return true;
        }
      }

      public bool Undo()
      {
        // Walks backwards from the last entry. For example, with the log [Add x, Remove y], Undo
        // first adds y back and then removes x, restoring the state from before the transaction.
        for (int aI = m_Operations.Count; aI-- > 0; )
        {
          m_Operations[aI].Undo(m_Set);
        }
        return true;
      }

      public bool Redo()
      {
        foreach (ISetUndo sU in m_Operations)
        {
          sU.Redo(m_Set);
        }
        return true;
      }

      public interface ISetUndo
      {
        bool Undo(SetBase<T> set);

        bool Redo(SetBase<T> set);
      }
    }

    RecordChangesImpl m_RecordChanges;

    protected RecordChangesImpl RecordChanges
    {
      get
      {
        return m_RecordChanges;
      }

      set
      {
        m_RecordChanges = value;
      }
    }

    public SetBase()
    {
    }

    public virtual void ForceAdd(IEnumerable<T> eN)
    {
      if (eN == null)
        return;
      foreach (T t in eN)
      {
        ForceAdd(t);
      }
    }

    /// <summary>
    /// With undoRequested false, no recording is opened and the following changes are applied
    /// without being logged.
    /// </summary>
    public virtual void BeginTransaction(bool undoRequested)
    {
      if (undoRequested)
      {
        m_RecordChanges = new RecordChangesImpl(this);
      }
    }

    public virtual IUndo EndTransaction()
    {
      RaiseEvent(null);
      RecordChangesImpl aR = m_RecordChanges;
      m_RecordChanges = null;
      return aR;
    }

    #region Transaction stuff

    public virtual ITransactionInstance BeginReadTransaction()
    {
      ITransactionInstance tI;
      // The base timed overload always returns true, so this throws only when an override, such as
      // the locking one in SafeSet, reports failure.
      if (!BeginReadTransaction(Infinity, out tI))
      {
        throw new Exception("Could not open ReadTransaction");
      }
      return tI;
    }

    public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      tI = null;
      // Not MT-safe, only needed if SafeSet / ConcurrentSet...
      return true;
    }

    public virtual void EndReadTransaction(ITransactionInstance tI)
    {
      // Not MT-safe, only needed if SafeSet / ConcurrentSet...
    }

    public virtual ITransactionInstance BeginWriteTransaction()
    {
      ITransactionInstance tI;
      if (!BeginWriteTransaction(Infinity, out tI))
      {
        throw new Exception("Could not open WriteTransaction");
      }
      return tI;
    }

    public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      tI = null;
      // Not MT-safe, only needed if SafeSet / ConcurrentSet...
      return true;
    }

    public virtual void EndWriteTransaction(ITransactionInstance tI)
    {
      // Not MT-safe, only needed if SafeSet / ConcurrentSet...
      RaiseEvent(null);
    }
    #endregion

    #region IChangeSet<T> Members

    /// <summary>
    /// Removes all elements from the Set
    /// </summary>
    public virtual void Clear()
    {
      if (m_RecordChanges != null)
      {
        m_RecordChanges.Add(new RecordChangesImpl.ChangeClear(this));
      }
      ClearHelper();
    }

    public virtual void Add(T t)
    {
      // Only an element that was really added is logged, so undo never removes an element that was
      // already present before the transaction.
      if (AddHelper(t))
      {
        if(m_RecordChanges!=null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeAdd(t));
        }
      }
    }

    public virtual void Add(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Add(t);
      }
    }

    public virtual void Remove(T t)
    {
      if (RemoveHelper(t))
      {
        if(m_RecordChanges!=null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeRemove(t));
        }
      }
    }

    public virtual void Remove(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Remove(t);
      }
    }

    public virtual void Toggle(T t)
    {
      // Toggle always changes the set, so exactly one entry is logged: an add if t was absent, or
      // a remove if it was present.
      bool wasAdded = ToggleHelper(t);
      if (m_RecordChanges != null)
      {
        if (wasAdded)
          m_RecordChanges.Add(new RecordChangesImpl.ChangeAdd(t));
        else
          m_RecordChanges.Add(new RecordChangesImpl.ChangeRemove(t));
      }
    }
    #endregion
    
    public abstract void ForceAdd(T t);

    public virtual void Toggle(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Toggle(t);
      }
    }

    public abstract void ClearHelper();

    public abstract bool AddHelper(T t);

    /// <summary>
    /// The bulk helpers discard the per-element results, so they give no sign of how many elements
    /// actually changed.
    /// </summary>
    public virtual void AddHelper(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        AddHelper(t);
      }
    }

    public abstract bool RemoveHelper(T t);

    public virtual void RemoveHelper(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        RemoveHelper(t);
      }
    }

    public virtual bool ToggleHelper(T t)
    {
      // Returns true when t was absent and has been added, and false when it was present and has
      // been removed.
      bool added = !IsIn(t);
      if (added)
      {
        AddHelper(t);
        return added;
      }
      else
      {
        RemoveHelper(t);
        return added;
      }
    }

    public virtual void ToggleHelper(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        ToggleHelper(t);
      }
    }
  }
}
