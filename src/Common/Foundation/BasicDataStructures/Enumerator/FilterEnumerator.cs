/*
 * Wraps an inner enumerator and skips the elements a predicate rejects; Create returns the inner
 * enumerator itself when no predicate is given. Current, Reset and Dispose forward to the inner
 * enumerator, and Dispose also drops the reference to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class FilterEnumerator<T>:DisposableBase, IEnumerator<T>
  {
    public static IEnumerator<T> Create(IEnumerator<T> filtered, Functor<T, bool> filter)
    {
      if (filter == null)
        return filtered;
      return new FilterEnumerator<T>(filtered, filter);
    }
    Functor<T, bool> m_Filter;  //used to determine wether to filter the current element from filter enumerator
    public Functor<T, bool> Filter
    {
      get
      {
        return this.m_Filter;
      }
      set
      {
        if (value == null)
        {
          // A null filter becomes an accept-all delegate, so MoveNext calls Filter without a null
          // check.
          this.m_Filter = delegate(T t){return true;};
        }
        else
        {
          this.m_Filter = value;
        }
      }
    }


    IEnumerator<T> m_Filtered;
    public FilterEnumerator(IEnumerator<T> filtered):this(filtered,null)
    {
    }
    public FilterEnumerator(IEnumerator<T> filtered, Functor<T, bool> filter)
    {
      this.m_Filtered = filtered;
      this.Filter = filter;
    }
    #region IEnumerator<T> Members

    public T Current
    {
      get
      {
        // After a true MoveNext this is the last element the filter accepted, read straight from
        // the inner enumerator.
        return m_Filtered.Current;
      }
    }

    #endregion

    #region IEnumerator Members

    object IEnumerator.Current
    {
      get
      {
        return m_Filtered.Current;
      }
    }

    public bool MoveNext()
    {
      // Rejected elements are consumed and skipped; false means the inner enumerator is exhausted.
      while(m_Filtered.MoveNext())
      {
        if (this.Filter(m_Filtered.Current))
          return true;
      }
      return false;
    }

    public void Reset()
    {
      m_Filtered.Reset();
    }

    #endregion

    #region IDisposable Members

    public override void Dispose()
    {
      base.Dispose();
      m_Filtered.Dispose();
      m_Filtered = null;
    }

    #endregion
  }
}
