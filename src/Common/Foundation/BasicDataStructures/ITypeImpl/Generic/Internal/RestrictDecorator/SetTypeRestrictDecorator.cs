using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.RestrictDecorator
{
  /// <summary>
  /// A set restriction. The rating functor judges whole set values, not single elements, while
  /// every set operation goes to the decorated type.
  /// </summary>
  internal sealed class SetTypeRestrictDecorator<T, TValue>
    : OtherTypeRestrictDecorator<T, IEnumerable<TValue>, ISetType<T, TValue>>, ISetType<T, TValue>
  {
    /// <summary>
    /// The rating functor takes the whole set as IEnumerable&lt;TValue&gt;. A null functor falls
    /// back to the decorated rating.
    /// </summary>
    internal SetTypeRestrictDecorator(ISetType<T, TValue> decorated, Functor<T, IEnumerable<TValue>, double> rateIsValue)
      : base(decorated, rateIsValue)
    {
    }

    /// <summary>
    /// The adapter wraps this decorator so non-generic callers see the restricted rating.
    /// </summary>
    public override IType Adapt(T entity = default)
    {
      return new SetTypeAdapter<T, TValue>(this, entity);
    }

    #region ISetType<T,TValue> Member

    /// <summary>
    /// Type of the set elements
    /// </summary>
    public IType<T, TValue> ElementType
    {
      // The element type is not restricted, so per-element checks still use the decorated rules.
      get { return decorated.ElementType; }
    }

    /// <summary>
    /// Whether the elements are ordered
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <returns>
    /// Whether the elements are ordered
    /// </returns>
    public bool IsOrderDependent(T obj)
    {
      return decorated.IsOrderDependent(obj);
    }

    /// <summary>
    /// Whether the set can contain multiple references to the same element
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <returns>
    /// Whether the set can contain multiple references to the same element
    /// </returns>
    public bool SupportsMultipleOccurrences(T obj)
    {
      return decorated.SupportsMultipleOccurrences(obj);
    }

    /// <summary>
    /// Add set elements to a set
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">The set</param>
    /// <param name="elems">Values to add</param>
    /// <returns>
    /// Set with added elements, the IEnumerable instance belongs to the new set
    /// </returns>
    public IEnumerable<TValue> AddElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems)
    {
      // The result is not checked against the restriction. Callers that need it must rate the
      // returned set themselves.
      return decorated.AddElements(obj, v, elems);
    }

    /// <summary>
    /// Remove set elements from a set
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">The set</param>
    /// <param name="elems">Values to remove</param>
    /// <returns>
    /// Set with removed elements, the IEnumerable instance belongs to the new set
    /// </returns>
    public IEnumerable<TValue> RemoveElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems)
    {
      return decorated.RemoveElements(obj, v, elems);
    }

    /// <summary>
    /// Add set elements to and remove set elements from a set
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">The set</param>
    /// <param name="addElems">Values to add</param>
    /// <param name="removeElems">Values to remove</param>
    /// <returns>
    /// The new set, the IEnumerable instance belongs to the new set
    /// </returns>
    public IEnumerable<TValue> AddRemoveElements(T obj, IEnumerable<TValue> v,
        IEnumerable<TValue> addElems, IEnumerable<TValue> removeElems)
    {
      return decorated.AddRemoveElements(obj, v, addElems, removeElems);
    }

    /// <summary>
    /// Create set with the given elements
    /// </summary>
    /// <param name="obj">Model object</param>
    /// <param name="v">set, if the return value is false this value is undefined</param>
    /// <param name="elems">Values to set</param>
    /// <returns>
    /// Whether it succeeded to do the operation
    /// </returns>
    public bool Create(T obj, ref IEnumerable<TValue> v, IEnumerable<TValue> elems)
    {
      // Creation goes to the decorated type unchanged, so a created set can still fail the
      // restricted rating.
      return decorated.Create(obj, ref v, elems);
    }

    #endregion ISetType<T,TValue> Member
  }
}
