using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
  /// <summary>
  /// Presents a vector type over model type TTarget as one over T by mapping each model object
  /// through the transformation before delegating. Element values are not transformed, only the
  /// model object.
  /// </summary>
  internal sealed class VectorTypeTransformatorDecorator<T, TTarget, TValue>
    : OtherTypeTransformatorDecorator<T, TTarget, IEnumerable<TValue>, IVectorType<TTarget, TValue>>,
    IVectorType<T, TValue>
  {
    #region constructor

    public VectorTypeTransformatorDecorator(IVectorType<TTarget, TValue> target, Functor<T, TTarget> transformation)
      : base(target, transformation)
    {
    }

    #endregion constructor

    /// <summary>
    /// The adapter wraps this decorator, not the target, so non-generic callers keep the
    /// transformation.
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
      // The count range comes from the target, evaluated on the transformed object.
      target.CountRange(transformation(obj), out minCount, out maxCount);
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
      // The element type is transformed too, so callers of the result can pass T objects.
      return target.GetElementType(index).Transform(transformation);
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
      return target.GetElementType(v, index).Transform(transformation);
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
      // Only the model object is mapped, and the vector value is passed through by reference, so
      // the target may replace it.
      return target.SetElementValue(transformation(obj), ref v, elem, index);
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
      return target.CreateValue(transformation(obj), out v, elems);
    }

    #endregion IVectorType<T,TValue> Member
  }
}
