using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.RestrictDecorator
{
  /// <summary>
  /// A vector restriction. Only the rating of whole vectors is narrowed, while the count range,
  /// element types and construction come from the decorated type.
  /// </summary>
  internal sealed class VectorTypeRestrictDecorator<T, TValue>
   : OtherTypeRestrictDecorator<T, IEnumerable<TValue>, IVectorType<T, TValue>>, IVectorType<T, TValue>
  {
    /// <summary>
    /// A null rating functor keeps the decorated rating.
    /// </summary>
    public VectorTypeRestrictDecorator(IVectorType<T, TValue> decorated, Functor<T, IEnumerable<TValue>, double> rateIsValue)
      : base(decorated, rateIsValue)
    {
    }

    /// <summary>
    /// The adapter wraps this decorator so non-generic callers keep the narrowed rating.
    /// </summary>
    public override IType Adapt(T entity = default)
    {
      return new VectorTypeAdapter<T, TValue>(this, entity);
    }

    #region IVectorType<T,TValue> Member

    /// <summary>
    /// Compute the minimum and maximum number of entries in an instance of the vector
    /// </summary>
    /// <param name="obj">generic type instance</param>
    /// <param name="minCount">Reference to store the minimum count</param>
    /// <param name="maxCount">Reference to store the maximum count</param>
    public void CountRange(T obj, out int minCount, out int maxCount)
    {
      decorated.CountRange(obj, out minCount, out maxCount);
    }

    /// <summary>
    /// Compute the IType of an element of the vector
    /// </summary>
    /// <param name="index">index of the element</param>
    /// <returns>
    /// IType for the element
    /// </returns>
    public IType<T, TValue> GetElementType(int index)
    {
      // Element types come back undecorated, so the restriction does not apply to single elements.
      return decorated.GetElementType(index);
    }

    /// <summary>
    /// Compute the IType of an element of the vector
    /// </summary>
    /// <param name="v">The vector containing the index elements</param>
    /// <param name="index">index of the element within the vector</param>
    /// <returns>
    /// IType for the element
    /// </returns>
    public IType<T, TValue> GetElementType(IEnumerable<TValue> v, int index)
    {
      return decorated.GetElementType(v, index);
    }

    /// <summary>
    /// Set an element to a vector value
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">vector value</param>
    /// <param name="elem">Element value</param>
    /// <param name="index">Index of the element</param>
    /// <returns>
    /// Whether it succeeded to set this element
    /// </returns>
    public bool SetElementValue(T obj, ref IEnumerable<TValue> v, TValue elem, int index)
    {
      // The vector may be replaced through the reference. The new value is not re-rated here.
      return decorated.SetElementValue(obj, ref v, elem, index);
    }

    /// <summary>
    /// Create vector with the given elements
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">vector which contains the element values, if the return value is false this value is undefined</param>
    /// <param name="elems">Values of the elements of the created vector</param>
    /// <returns>
    /// Whether it succeeded to do the operation
    /// </returns>
    public bool CreateValue(T obj, out IEnumerable<TValue> v, IEnumerable<TValue> elems)
    {
      return decorated.CreateValue(obj, out v, elems);
    }

    #endregion IVectorType<T,TValue> Member
  }
}
