/*
 * Wraps another equality comparer, counting each Equals or GetHashCode call and sleeping for
 * CallDelay before it, with results taken unchanged from the wrapped comparer.
 */
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using System;
  using System.Threading;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public class DelayedEqualityComparer<T> : IEqualityComparer<T>
  {
    IEqualityComparer<T> m_EqualityComparer;
    TimeSpan m_CallDelay;
    int m_EqualCalls;
    int m_HashCalls;

    void WaitCallDelay()
    {
      // CallDelay starts at zero, and Thread.Sleep with zero only yields the rest of the time
      // slice; a negative delay other than -1 ms throws.
      var delay = this.m_CallDelay;
      Thread.Sleep(delay);
    }

    public TimeSpan CallDelay
    {
      get { return m_CallDelay; }
      set { m_CallDelay = value; }
    }

    public DelayedEqualityComparer(IEqualityComparer<T> eC)
    {
      this.m_EqualityComparer = eC;
    }

    #region IEqualityComparer<T> Members

    public bool Equals(T x, T y)
    {
      ++m_EqualCalls;
      WaitCallDelay();
      return this.m_EqualityComparer.Equals(x, y);
    }

    public int GetHashCode(T obj)
    {
      ++m_HashCalls;
      WaitCallDelay();
      return this.m_EqualityComparer.GetHashCode(obj);
    }

    #endregion
  }
}
