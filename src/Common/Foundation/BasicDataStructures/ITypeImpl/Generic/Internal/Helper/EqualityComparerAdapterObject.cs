/*
 * Reverse bridge: an IEqualityComparer<object> serves as a comparer over TValue. Arguments are
 * passed through as object, so value-type arguments are boxed before comparison.
 */
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper
{
  internal sealed class EqualityComparerAdapterObject<TValue> : IEqualityComparer<TValue>
  {
    #region fields
    private readonly IEqualityComparer<object> adaptee;
    #endregion

    internal EqualityComparerAdapterObject(IEqualityComparer<object> adaptee)
    {
      this.adaptee = adaptee;
    }

    #region IEqualityComparer<TValue> Members

    bool IEqualityComparer<TValue>.Equals(TValue x, TValue y)
    {
      // No cast is needed here, so any TValue, including null, reaches the wrapped comparer
      // unchanged.
      return adaptee.Equals(x, y);
    }

    int IEqualityComparer<TValue>.GetHashCode(TValue obj)
    {
      return adaptee.GetHashCode(obj);
    }

    #endregion

    #region System.Object
    public override bool Equals(object obj)
    {
      var other = obj as EqualityComparerAdapterObject<TValue>;
      // Equality and hashing of the adapter follow the wrapped comparer, the same scheme as the
      // opposite adapter.
      return other != null && Equals(adaptee, other.adaptee);
    }

    public override int GetHashCode()
    {
      return adaptee.GetHashCode();
    }
    #endregion
  }
}
