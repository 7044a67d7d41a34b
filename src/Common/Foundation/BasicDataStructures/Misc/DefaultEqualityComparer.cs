/*
 * Null-safe equality comparer that defers to the type's own Equals and GetHashCode.
 */
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public class DefaultEqualityComparer<T> : IEqualityComparer<T>
  {
    public bool Equals(T x, T y)
    {
      // If either value is null, the two are equal only when both are.
      if ((object)x == null || (object)y == null)
        return (object)x == (object)y;
      return x.Equals(y);
    }

    public int GetHashCode(T obj)
    {
      if ((object)obj == null)
        return 11;
      return obj.GetHashCode();
    }
  }
}
