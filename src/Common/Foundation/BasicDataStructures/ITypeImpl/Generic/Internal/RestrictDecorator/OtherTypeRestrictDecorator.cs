/*
 * Wraps an existing type and forwards every query to it, changing only how candidate values are
 * rated. RateIsValue uses the supplied functor when one is given and falls back to the wrapped
 * type otherwise. Change notifications are bridged by handing Connect and Unconnect to
 * ChangedWrapper, which subscribe RaiseEvent to the wrapped type's Changed event. The specialised
 * decorators for range, set and vector types derive from this class and reach the wrapped instance
 * through the protected field.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.RestrictDecorator
{
  internal class OtherTypeRestrictDecorator<T, TValue, TDecorated>
    : OtherTypeBase<T, TValue>
    where TDecorated : IType<T, TValue>
  {
    /// <summary>
    /// Kept protected so that derived decorators can call the members of their own wrapped
    /// interface directly.
    /// </summary>
    protected readonly TDecorated decorated;
    /// <summary>
    /// May be null, in which case rating is left to the wrapped type.
    /// </summary>
    private readonly Functor<T, TValue, double> rateIsValue;

    public OtherTypeRestrictDecorator(TDecorated decorated, Functor<T, TValue, double> rateIsValue)
    {
      this.decorated = decorated;
      this.rateIsValue = rateIsValue;

      // Both functors must be set here, before any subscriber attaches to Changed.
      ChangedWrapper.ConnectFunctor = Connect;
      ChangedWrapper.UnConnectFunctor = Unconnect;
    }

    /// <summary>
    /// The cast assumes the decorated type also implements IGenericEventSource&lt;object, TypeChangedEventArgs&lt;T&gt;&gt;; otherwise
    /// connecting throws InvalidCastException.
    /// </summary>
    private void Connect(object o)
    {
      ((IGenericEventSource<object, TypeChangedEventArgs<T>>)(decorated)).Changed += RaiseEvent;
    }
    /// <summary>
    /// Detaches the same RaiseEvent delegate that Connect attached, through the same cast; it fails
    /// in the same way when the interface is missing.
    /// </summary>
    private void Unconnect(object o)
    {
      ((IGenericEventSource<object, TypeChangedEventArgs<T>>)(decorated)).Changed -= RaiseEvent;
    }

    public override IEnumerable<IType> SuperTypes(T obj)
    {
      // The casts select the interface members explicitly; every forwarding method below follows
      // this pattern.
      return ((IType<T>)(decorated)).SuperTypes(obj);
    }

    public override double RateIsValue(T obj, TValue v)
    {
      // This is the only member whose behaviour can differ from the wrapped type.
      return rateIsValue != null ? rateIsValue.Invoke(obj, v) : ((IType<T, TValue>)(decorated)).RateIsValue(obj, v);
    }

    public override string GetName(T obj, string staticEnv, string dynEnv)
    {
      return ((IType<T>)(decorated)).GetName(obj, staticEnv, dynEnv);
    }

    public override IEnumerable<Type> Types(T obj)
    {
      return ((IType<T>)(decorated)).Types(obj);
    }

    public override IEnumerable<TValue> Values(T obj)
    {
      // The restriction does not filter Values, so an enumerated value can still rate 0 here.
      return ((IType<T, TValue>)(decorated)).Values(obj);
    }

    public override IEqualityComparer<TValue> EqualityComparer(T obj)
    {
      return ((IType<T, TValue>)(decorated)).EqualityComparer(obj);
    }

    /// <summary>
    /// Conversions and string parsing ignore rateIsValue, so they may accept values that the
    /// restriction rates 0.
    /// </summary>
    public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
    {
      return ((IType<T, TValue>)(decorated)).FromArbitraryValue(obj, ref v, staticEnv, dynEnv);
    }

    public override bool FromValueContainer(T obj, object container, out TValue v)
    {
      return ((IType<T, TValue>)(decorated)).FromValueContainer(obj, container, out v);
    }

    public override double RateFromValueContainer(T obj, object container)
    {
      return ((IType<T, TValue>)(decorated)).RateFromValueContainer(obj, container);
    }

    public override int NumberOfValues(T obj)
    {
      return ((IType<T>)(decorated)).NumberOfValues(obj);
    }

    /// <summary>
    /// Forwarded, so the range check follows the wrapped count, not the restricted ratings.
    /// </summary>
    public override bool HasInRangeNumberOfValues(T obj, long min, long max)
    {
      return ((IType<T>)(decorated)).HasInRangeNumberOfValues(obj, min, max);
    }

    public override Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
    {
      return ((IType<T>)(decorated)).GetStringRepresentationRegex(obj, staticEnv, dynEnv);
    }

    public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv)
    {
      return ((IType<T, TValue>)(decorated)).TryStringToValue(obj, s, out v, staticEnv, dynEnv);
    }

    public override string ValueToString(T obj, TValue o, string staticEnv, string dynEnv)
    {
      return ((IType<T, TValue>)(decorated)).ValueToString(obj, o, staticEnv, dynEnv);
    }

    public override string Unit(T obj)
    {
      return ((IType<T>)(decorated)).Unit(obj);
    }

    public override bool IsSmaller(T obj, TValue v1, TValue v2)
    {
      return ((IType<T, TValue>)(decorated)).IsSmaller(obj, v1, v2);
    }

    public override IEnumerable<TValue> MaximalValues(T obj)
    {
      return ((IType<T, TValue>)(decorated)).MaximalValues(obj);
    }

    public override IEnumerable<TValue> MinimalValues(T obj)
    {
      return ((IType<T, TValue>)(decorated)).MinimalValues(obj);
    }

    public override IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
    {
      return ((IType<T, TValue>)(decorated)).NextBiggerValues(obj, v);
    }

    public override IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
    {
      return ((IType<T, TValue>)(decorated)).NextSmallerValues(obj, v);
    }

    public override Bool3 SupportsStringToValue(T obj)
    {
      return ((IType<T>)(decorated)).SupportsStringToValue(obj);
    }

    /// <summary>
    /// Default values also come from the wrapped type without being rated.
    /// </summary>
    public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
    {
      return ((IType<T, TValue>)(decorated)).TryGetDefaultValue(obj, viewName, out defaultValue);
    }

    public override IReadSet<string> DefaultValueViewPointSet(T obj)
    {
      return ((IType<T>)(decorated)).DefaultValueViewPointSet(obj);
    }
  }
}
