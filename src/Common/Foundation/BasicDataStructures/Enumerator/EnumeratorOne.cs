/*
 * Enumerator that yields a single value: the first MoveNext returns true and later calls return
 * false until Reset re-arms it; Dispose resets the value to default(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class EnumeratorOne<T>: DisposableBase, IEnumerator<T>
  {
    T m_Value;
    /// <summary>
    /// True until the first MoveNext. Current ignores it and returns the value even before the
    /// first call and after the end.
    /// </summary>
    bool m_BeforeStart;

    public EnumeratorOne(T v)
    {
      m_Value = v;
      m_BeforeStart = true;
    }
    #region IEnumerator<T> Members
    public T Current
    {
      get
      {
        return this.m_Value;
      }
    }
    #endregion
    #region IEnumerator Members
    object IEnumerator.Current
    {
      get
      {
        return this.m_Value;
      }
    }

    public bool MoveNext()
    {
      bool b = this.m_BeforeStart;
      this.m_BeforeStart = false;
      return b;
    }

    public void Reset()
    {
      this.m_BeforeStart = true;
    }
    #endregion
    #region IDisposable Members
    public override void Dispose()
    {
      base.Dispose();
      this.m_Value = default(T);
    }
    #endregion
  }
}
