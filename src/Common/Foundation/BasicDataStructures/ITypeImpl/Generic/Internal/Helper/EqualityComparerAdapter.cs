/*
 * Two-way comparer bridge, paired with the adapter in the opposite direction: an
 * IEqualityComparer<TValue> serves as a comparer over object. Each call casts its arguments to
 * TValue and hands them to the wrapped comparer.
 */
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper
{
  internal sealed class EqualityComparerAdapter<TValue> : IEqualityComparer<object>
  {
    #region fields
    private readonly IEqualityComparer<TValue> adaptee;
    #endregion

    internal EqualityComparerAdapter(IEqualityComparer<TValue> adaptee)
    {
      this.adaptee = adaptee;
    }

    #region IEqualityComparer<object> Members

    bool IEqualityComparer<object>.Equals(object x, object y)
    {
      // The direct casts throw InvalidCastException for arguments that are not TValue; a null
      // argument fails this way when TValue is a value type.
      return adaptee.Equals((TValue)x, (TValue)y);
    }

    int IEqualityComparer<object>.GetHashCode(object obj)
    {
      return adaptee.GetHashCode((TValue)obj);
    }

    #endregion

    #region System.Object
    public override bool Equals(object obj)
    {
      var other = obj as EqualityComparerAdapter<TValue>;
      // Two adapters are equal when their wrapped comparers are equal, and GetHashCode hashes that
      // same comparer, so the two overrides stay consistent.
      return other != null && Equals(adaptee, other.adaptee);
    }

    public override int GetHashCode()
    {
      return adaptee.GetHashCode();
    }
    #endregion
  }
}
