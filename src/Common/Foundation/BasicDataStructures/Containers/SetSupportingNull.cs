/*
 * Wraps a read view and a change view of a set so that null can also be a member. Null is held as
 * a flag here and is never passed on, while every other element and every transaction call goes to
 * the wrapped views. Reads go to ReadSet and writes go to ChangeSet. Count, IsIn and enumeration
 * therefore show the writes only when both views are the same set, as Create arranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  /// <summary>
  /// This class allows you to have Sets that can contain null. It only allows you
  /// to have Null in the Set once for being a set obviously... It passes all
  /// the functionality to a sets supplied in the constructor.
  /// </summary>
  [ComVisible(false)]
  public class SetSupportingNull<T> : BasicReadSet<T>, IChangeSet<T>, ITransaction
  {
    IReadSet<T> m_ReadSet;
    IChangeSet<T> m_ChangeSet;
    bool m_IsNullContained;

    public static SetSupportingNull<T> Create(IEqualityComparer<T> eC)
    {
      // One Set serves as both views, so changes made through ChangeSet are seen by ReadSet.
      Set<T> set = new Set<T>(eC);
      return new SetSupportingNull<T>(set, set);
    }

    public IReadSet<T> ReadSet
    {
      get
      {
        return m_ReadSet;
      }
    }

    public IChangeSet<T> ChangeSet
    {
      get
      {
        return m_ChangeSet;
      }
    }


    public SetSupportingNull(IReadSet<T> rS, IChangeSet<T> cS)
    {
      m_ReadSet = rS;
      m_ChangeSet = cS;
    }

    /// <summary>
    /// Removes all elements from the Set
    /// </summary>
    public void Clear()
    {
      m_IsNullContained = false;
      ChangeSet.Clear();
    }

    public void Add(T t)
    {
      // For a non-nullable value type T this test is never true, so every element goes to
      // ChangeSet. Adding null twice still leaves a single null member, because it only sets the
      // flag.
      if (t == null)
      {
        m_IsNullContained = true;
        return;
      }
      ChangeSet.Add(t);
    }

    public void Add(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Add(t);
      }
    }

    public void Remove(T t)
    {
      if (t == null)
      {
        m_IsNullContained = false;
        return;
      }
      ChangeSet.Remove(t);
    }

    public void Remove(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Remove(t);
      }
    }

    public void Toggle(T t)
    {
      if (t == null)
      {
        // Toggling null flips the flag, and nothing is forwarded to the wrapped set.
        m_IsNullContained = !m_IsNullContained;
        return;
      }
      ChangeSet.Toggle(t);
    }

    public void Toggle(IEnumerable<T> eN)
    {
      foreach (T t in eN)
      {
        Toggle(t);
      }
    }

    public void BeginTransaction(bool undoRequested)
    {
      ChangeSet.BeginTransaction(undoRequested);
    }

    public IUndo EndTransaction()
    {
      return ChangeSet.EndTransaction();
    }

    public ITransactionInstance BeginReadTransaction()
    {
      return ((ITransaction)ChangeSet).BeginReadTransaction();
    }

    public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      return ((ITransaction)ChangeSet).BeginReadTransaction(tS, out tI);
    }

    public void EndReadTransaction(ITransactionInstance tI)
    {
      ChangeSet.EndReadTransaction(tI);
    }

    public ITransactionInstance BeginWriteTransaction()
    {
      return ((ITransaction)ChangeSet).BeginWriteTransaction();
    }

    public bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      return ((ITransaction)ChangeSet).BeginWriteTransaction(tS, out tI);
    }

    public void EndWriteTransaction(ITransactionInstance tI)
    {
      ChangeSet.EndWriteTransaction(tI);
    }

    public override long Count
    {
      get
      {
        // The null flag counts as one extra element. For example, a wrapped set with 3 elements
        // plus null gives 4.
        long count = ReadSet.Count;
        if (m_IsNullContained)
        {
          count++;
        }
        return count;
      }
    }

    /// <summary>
    /// Determines wether or not the argument is constained in the Set
    /// </summary>
    /// <param name="t">the tested element</param>
    /// <returns>true if it is in the Set, otherwise false</returns>
    public override bool IsIn(T t)
    {
      if (t == null)
      {
        return m_IsNullContained;
      }
      return ReadSet.IsIn(t);
    }

    private IEnumerator<T> GetEnumeratorWithNull()
    {
      // Null comes first, as default(T), before the wrapped elements. The wrapped enumerator is
      // created only once the iteration moves past null.
      yield return default(T);
      IEnumerator<T> aE = ReadSet.GetEnumerator();
      while (aE.MoveNext())
      {
        yield return aE.Current;
      }
    }

    public override IEnumerator<T> GetEnumerator()
    {
      // The choice is made when the enumerator is requested, so a null added or removed afterwards
      // does not change an enumeration already in progress.
      if (!m_IsNullContained)
      {
        return ReadSet.GetEnumerator();
      }
      else
      {
        return GetEnumeratorWithNull();
      }
    }
  }
}
