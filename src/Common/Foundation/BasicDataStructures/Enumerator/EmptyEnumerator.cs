/*
 * Enumerator over no elements: MoveNext always returns false, Reset does nothing and both Current
 * properties return default(T), so it serves wherever an empty sequence is needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class EmptyEnumerator<T>:DisposableBase, IEnumerator<T>
  {
    #region IEnumerator<T> Members

    public T Current
    {
      get 
      {
        return default(T);
      }
    }

    #endregion

    #region IEnumerator Members

    object IEnumerator.Current
    {
      get 
      {
        return default(T);
      }
    }

    public bool MoveNext()
    {
      return false;
    }

    public void Reset()
    {
    }

    #endregion

    #region IDisposable Members

    public override void Dispose()
    {
      base.Dispose();
    }

    #endregion
  }
}
