using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.RestrictDecorator
{
  /// <summary>
  /// A range restriction that keeps the decorated bounds and inclusion flags and narrows only the
  /// rating.
  /// </summary>
  internal sealed class RangeTypeRestrictDecorator<T, TValue>
    : OtherTypeRestrictDecorator<T, TValue, IRangeType<T, TValue>>, IRangeType<T, TValue>
  {
    /// <summary>
    /// The rating functor may be null, in which case the decorated rating is used.
    /// </summary>
    internal RangeTypeRestrictDecorator(IRangeType<T, TValue> decorated, Functor<T, TValue, double> rateIsValue)
      : base(decorated, rateIsValue)
    {
    }

    /// <summary>
    /// The adapter wraps this decorator so the restricted rating is still seen through the
    /// non-generic interface.
    /// </summary>
    public override IType Adapt(T entity = default)
    {
      return new RangeTypeAdapter<T, TValue>(this, entity);
    }

    #region IRangeType<T,TValue> Member

    /// <summary>
    /// Smallest value in the range
    /// </summary>
    /// <param name="obj">model item</param>
    /// <returns>
    /// Interval bound, depends on the return value of <see
    /// cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType{T,TValue}.LowerBoundIncluded">LowerBoundIncluded</see>
    /// </returns>
    public TValue LowerBound(T obj)
    {
      // Bounds are not tightened by the restriction. A value inside the bounds may still be rated
      // as invalid.
      return decorated.LowerBound(obj);
    }

    /// <summary>
    /// Whether the lower interval bound is included within the range
    /// </summary>
    /// <param name="obj">model item</param>
    /// <returns>
    /// Returns whether the lower interval bound is included within the range
    /// </returns>
    public bool LowerBoundIncluded(T obj)
    {
      return decorated.LowerBoundIncluded(obj);
    }

    /// <summary>
    /// Greatest value in the range
    /// </summary>
    /// <param name="obj">model item</param>
    /// <returns>
    /// Interval bound, depends on the return value of <see
    /// cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType{T,TValue}.UpperBoundIncluded">UpperBoundIncluded</see>
    /// </returns>
    public TValue UpperBound(T obj)
    {
      return decorated.UpperBound(obj);
    }

    /// <summary>
    /// Whether the upper interval bound is included within the range
    /// </summary>
    /// <param name="obj">model item</param>
    /// <returns>
    /// Returns whether the upper interval bound is included within the range
    /// </returns>
    public bool UpperBoundIncluded(T obj)
    {
      return decorated.UpperBoundIncluded(obj);
    }

    #endregion IRangeType<T,TValue> Member
  }
}
