/// Provides implementations for genereic interface IX, where X is a concrete T.

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Text.RegularExpressions;

  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
  using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
  using torneTec.Common.Foundation.BasicDataStructures.Misc;
  using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;

  using torneTec.Common.Foundation.FundamentalTypes;

  // This is the most generic type with some default implementations
  [ComVisible(false)]
  public abstract class OtherTypeBase<T, TValue> : IType<T, TValue>, IAdaptableType<T>
  {
    /// <summary>
    /// Constructors

    /// </summary>
    protected OtherTypeBase()
    {
    }

    /// <summary>
    /// Methods

    /// </summary>
    public abstract double RateIsValue(T obj, TValue v);

    public abstract bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv);

    public abstract string Unit(T obj);

    public abstract string ValueToString(T obj, TValue v, string staticEnv, string dynEnv);

    public abstract IEnumerable<TValue> Values(T obj);

    /// <summary>
    /// IAdaptableType implementation

    /// </summary>
    public virtual IType Adapt(T entity = default(T))
    {
      // Wraps this typed instance together with one entity in an object that only exposes the
      // non-generic IType; when entity is omitted it is default(T).
      return new OtherTypeAdapter<T, TValue, IType<T, TValue>>(this, entity);
    }

    /// <summary>
    /// IType implementation

    /// </summary>
    public virtual IEnumerable<IType> SuperTypes(T obj)
    {
      // Yields a supertype only when Types reports exactly one CLR type. Zero types, several
      // types, a null first entry, or no IType registered for it in ITypeServicePoint all give
      // null. Example: the default Types returns {typeof(TValue)}, so the result is the single
      // IType that TypeForType maps TValue to.
      var ts = Types(obj);
      if (ts == null)
        return null;
      var t = ts.FirstOrDefault();
      // Skip(1).Any() detects a second entry without counting the whole sequence.
      if (t == null || ts.Skip(1).Any())
        return null;
      var it = ITypeServicePoint.TypeForType(t);
      if (it == null)
        return null;
      return Enumerable.Repeat(it, 1);
    }

    public virtual IEqualityComparer<TValue> EqualityComparer(T obj)
    {
      return System.Collections.Generic.EqualityComparer<TValue>.Default;
    }

    /// <summary>
    /// Accepts v unchanged when ITypeHelper.IsValue recognises it as a TValue and RateIsValue
    /// scores it above zero. Otherwise it parses v.ToString() with TryStringToValue. A null v
    /// returns false without being touched.
    /// </summary>
    public virtual bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
    {
      if (ITypeHelper.IsValue<TValue>(v) && RateIsValue(obj, (TValue)v) > 0.0)
        return true;

      string str = null;
      if (v != null)
        str = v.ToString();

      if (str == null)
        return false;

      TValue v_loc;
      if (TryStringToValue(obj, str, out v_loc, staticEnv, dynEnv))
      {
        // v is overwritten only after a successful parse, so a failed conversion leaves the
        // caller's object as it was.
        v = v_loc;
        return true;
      }

      return false;
    }

    public virtual bool FromValueContainer(T obj, object container, out TValue v)
    {
      v = default(TValue);
      return false;
    }

    /// <summary>
    /// The rating is binary: 1.0 when FromValueContainer can extract a value, else 0.0. With the
    /// default FromValueContainer it is always 0.0.
    /// </summary>
    public virtual double RateFromValueContainer(T obj, object container)
    {
      TValue v;
      if (FromValueContainer(obj, container, out v))
        return 1.0;
      return 0.0;
    }

    public virtual Bool3 SupportsStringToValue(T obj)
    {
      return Bool3.Unknown;
    }

    public virtual IEnumerable<Type> Types(T obj)
    {
      return System.Linq.Enumerable.Repeat(typeof(TValue), 1);
    }

    public virtual string GetName(T obj, string staticEnv, string dynEnv)
    {
      var result = new StringBuilder();
      IType<T, TValue> thisType = this;

      var allValues = thisType.Values(obj);
      if (allValues != null)
      {
        // Joins the string form of each value with "; " through ToStringMax, passing 20 and "...".
        // A type whose Values is null gets an empty name.
        result.Append(allValues.Select(obj1 => thisType.ValueToString(obj, obj1, staticEnv, dynEnv)).ToStringMax("; ", 20, "..."));
      }

      return result.ToString();
    }

    public virtual Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
    {
      return null;
    }

    /// <summary>
    /// A null Values means the value set cannot be enumerated; that case counts as in range only
    /// when max is -1. Otherwise HasInRangeCountValues checks the sequence against min and max.
    /// </summary>
    public virtual bool HasInRangeNumberOfValues(T obj, long min, long max)
    {
      var arr = Values(obj);
      if (arr == null)
        return (max == -1);
      return arr.HasInRangeCountValues(min, max);
    }

    /// <summary>
    /// Returns -1 for a value set that cannot be enumerated. Otherwise Count() walks the entire
    /// sequence.
    /// </summary>
    public virtual int NumberOfValues(T obj)
    {
      var arr = Values(obj);
      if (arr == null)
        return -1;
      return arr.Count();
    }

    public virtual bool IsSmaller(T obj, TValue v1, TValue v2)
    {
      // Comparer<TValue>.Default throws ArgumentException at compare time when TValue does not
      // implement IComparable.
      return Comparer<TValue>.Default.Compare(v1, v2) < 0;
    }

    /// <summary>
    /// null here and in the three methods below means the type offers no ordering neighbours or
    /// extremes; ordered types override them.
    /// </summary>
    public virtual IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
    {
      return null;
    }

    public virtual IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
    {
      return null;
    }

    public virtual IEnumerable<TValue> MaximalValues(T obj)
    {
      return null;
    }

    public virtual IEnumerable<TValue> MinimalValues(T obj)
    {
      return null;
    }

    public virtual bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
    {
      defaultValue = default(TValue);
      return false;
    }

    public virtual IReadSet<string> DefaultValueViewPointSet(T obj)
    {
      return null;
    }

    /// <summary>
    /// Take is lazy and yields at most maxValues items. A null Values passes through as null rather
    /// than as an empty sequence.
    /// </summary>
    public virtual IEnumerable<TValue> GetValues(T obj, int maxValues)
    {
      IEnumerable<TValue> arr = Values(obj);
      if (arr == null)
        return null;
      return arr.Take(maxValues);
    }

    #pragma warning disable 67 // "Never used" warning

    public event VoidFunctor<object, TypeChangedEventArgs<T>> Changed
    {
      add
      {
        ChangedWrapper.Event += value;
      }
      remove
      {
        ChangedWrapper.Event -= value;
      }
    }

    #pragma warning restore 67

    public void RaiseEvent(object sender, TypeChangedEventArgs<T> eA)
    {
      ChangedWrapper.RaiseEvent(sender, eA);
    }

    /// <summary>
    /// Public field shared by Changed and RaiseEvent. Being a field rather than a property, it is
    /// updated in place when a handler is added or removed.
    /// </summary>
    public EventWrapper<object, TypeChangedEventArgs<T>> ChangedWrapper;
  }
}
