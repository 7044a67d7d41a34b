/// Provides implementations for genereic interface IX, where X is a concrete T.

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic
{
  using System.Runtime.InteropServices;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
  using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;

  [ComVisible(false)]
  public abstract class RangeTypeBase<T, TValue> : OtherTypeBase<T, TValue>, IRangeType<T, TValue>
  {
    /// <summary>
    /// Constructors

    /// </summary>
    protected RangeTypeBase()
    {
    }

    /// <summary>
    /// Methods

    /// </summary>
    public override IType Adapt(T entity = default(T))
    {
      // Replaces the base OtherTypeAdapter with RangeTypeAdapter, built from this range type and
      // the entity.
      return new RangeTypeAdapter<T, TValue>(this, entity);
    }

    public abstract TValue UpperBound(T obj);

    public abstract TValue LowerBound(T obj);

    public abstract bool UpperBoundIncluded(T obj);

    public abstract bool LowerBoundIncluded(T obj);

    /// <summary>
    /// Builds interval notation: "[" on the left for an included lower bound and "]" for an
    /// excluded one, mirrored on the right. A null bound prints as -inf or +inf. Example: lower
    /// bound 0 included, upper bound null and excluded gives "[0, +inf[" when ValueToString renders
    /// 0 as "0".
    /// </summary>
    public override string GetName(T obj, string staticEnv, string dynEnv)
    {
      IRangeType<T, TValue> iface = this;

      var lB = iface.LowerBound(obj);
      var uB = iface.UpperBound(obj);

      // For a non-nullable value type TValue the null checks never match, so both bounds always go
      // through ValueToString.
      return (iface.LowerBoundIncluded(obj) ? "[" : "]") + ((lB != null)
        ? (iface.ValueToString(obj, lB, staticEnv, dynEnv)) : "-inf") + ", " + ((uB != null)
        ? (iface.ValueToString(obj, uB, staticEnv, dynEnv)) : "+inf") +
        (iface.UpperBoundIncluded(obj) ? "]" : "[");
    }
  }
}
