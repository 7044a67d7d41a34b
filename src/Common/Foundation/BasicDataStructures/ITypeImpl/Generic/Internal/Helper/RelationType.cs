/*
 * Describes a value chosen from the items related to a model object, optionally with an empty
 * choice. A value appears in three shapes. Values yields wrapped items read as Pair<T, bool>, and
 * FromArbitraryValue turns these into sequences of zero or one item. Strings are parsed by prefix
 * match against the item names. The comparer built in the constructor compares the sequence shape
 * element by element, so conversion through FromArbitraryValue should happen before values are
 * compared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper
{
  internal sealed class RelationType<T> : OtherType<T, object>
  {
    private readonly Functor<T, IEnumerable<T>> relation;
    private readonly Functor<T, T, bool> isChild;
    private readonly bool allowEmpty;
    private readonly IFunctor<T, string, string, string> valueGetterFunctor;
    private readonly Functor<T, string> valueGetter;

    private readonly IEqualityComparer<object> equalityComparer;

    internal RelationType(Functor<T, IEnumerable<T>> relation, Functor<T, T, bool> isChild, bool allowEmpty,
        IFunctor<T, string, string, string> valueGetterFunc, Functor<T, string> valueGetter)
    {
      this.relation = relation;
      this.isChild = isChild;
      this.allowEmpty = allowEmpty;
      valueGetterFunctor = valueGetterFunc;
      this.valueGetter = valueGetter;

      // Two identical references, including two nulls, are equal. Otherwise both must be
      // IEnumerable<T> and match element by element, so two distinct Pair instances are never
      // equal. Anything that is not a sequence hashes to 17.
      equalityComparer = new FunctorBasedEqualityComparer<object>((v1, v2) =>
        {
          var val1 = v1 as IEnumerable<T>;
          var val2 = v2 as IEnumerable<T>;
          if (v1 == v2)
          {
            return true;
          }
          if (Equals(val1, null) || Equals(val2, null))
          {
            return false;
          }
          return val1.AreEqual(val2, null);
        },
        v =>
        {
          var val = v as IEnumerable<T>;
          if (Equals(val, null))
          {
            return 17;
          }
          return val.CalculateHashCode(null);
        });
    }

    public override int NumberOfValues(T obj)
    {
      // The empty choice counts as one extra value: three related items with allowEmpty give 4.
      return relation(obj).Count() + (allowEmpty ? 1 : 0);
    }

    public override IEnumerable<object> Values(T obj)
    {
      if (allowEmpty)
      {
        // The empty choice is default(T), placed before the related items.
        return System.Linq.Enumerable.Concat(System.Linq.Enumerable.Repeat<T>(default(T), 1), relation(obj)).Select(o => FTuple.Get(o, true));
      }
      return relation(obj).Select(o => FTuple.Get(o, true));
    }

    public override string ValueToString(T obj, object o, string staticEnv, string dynEnv)
    {
      var val = o as IEnumerable<T>;
      if (!Equals(val, null))
      {
        // Only the first element is named; an empty sequence yields string.Empty.
        return val.Select(x =>
        {
          return valueGetterFunctor.Apply(x, staticEnv, dynEnv);
        }).FirstOrDefault() ?? string.Empty;
      }
      var valKind = o as Pair<T, bool>;
      if (!Equals(valKind, null))
      {
        // A pair holding default(T) is the empty choice; it falls through and, not being a string,
        // yields string.Empty.
        if (!Equals(valKind.First, default(T)))
        {
          // The pair's flag selects between the plain getter and the environment-aware functor.
          if (!valKind.Second)
          {
            return valueGetter(valKind.First);
          }
          return valueGetterFunctor.Apply(valKind.First, staticEnv, dynEnv);
        }
      }
      return o as string ?? string.Empty;
    }

    public override double RateIsValue(T obj, object v)
    {
      var val = v as Pair<T, bool>;
      // A pair scores 1 only if its item is a child of obj. Otherwise a sequence of exactly one
      // element scores 1, so an empty sequence scores 0 even when allowEmpty is set.
      if (!Equals(val, null) && isChild(obj, val.First))
      {
        return 1.0;
      }
      var enu = v as IEnumerable;
      return enu != null && enu.HasInRangeCountValues(1, 1) ? 1 : 0;
    }

    public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
    {
      var val = v as IEnumerable<T>;
      if (!Equals(val, null))
      {
        var lst = val.ToList();
        v = val;
        // The empty sequence is accepted only with allowEmpty. A single element must appear in the
        // relation of obj; two or more elements are rejected.
        return lst.Count == 0 && allowEmpty || lst.Count == 1 && relation(obj).Contains(lst.First());
      }
      var valKind = v as Pair<T, bool>;
      if (!Equals(valKind, null))
      {
        // A pair is accepted without checking the relation; default(T) becomes an empty array.
        v = Equals(valKind.First, default(T)) ? new T[] { } : new[] { valKind.First };
        return true;
      }
      object val2;
      // A non-string v arrives here as null, so the conversion fails.
      if (TryStringToValue(obj, v as string, out val2, staticEnv, dynEnv))
      {
        v = val2;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Converts a string into the associated value, return whether it succeeded
    /// </summary>
    /// <param name="obj">model object</param>
    /// <param name="s">The string to convert</param>
    /// <param name="v">The converted value, on a unsuccessful conversion the value is undefined</param>
    /// <param name="staticEnv">Static evaluation environment</param>
    /// <param name="dynEnv">dynamic evaluation environment</param>
    /// <returns>Whether the call succeeded</returns>
    public override bool TryStringToValue(T obj, string s, out object v, string staticEnv, string dynEnv)
    {
      v = null;
      if (s == null)
      {
        return false;
      }
      if (s != string.Empty)
      {
        // Matching is by prefix, case sensitive, with invariant culture; a null name never
        // matches. v receives every match even on failure. Example: "Ab" against "Abc" and "Abd"
        // gives two matches, so the call returns false.
        var values = Values(obj).OfType<Pair<T, bool>>()
          .Select(Pair<T, bool>.FirstComponent)
          .Where(i => valueGetterFunctor.Apply(i, staticEnv, dynEnv)?.StartsWith(s, StringComparison.InvariantCulture) ?? false).ToList();
        v = values;
        return (values.Count == 1);
      }
      // The empty string stands for the empty choice and is accepted only with allowEmpty.
      if (allowEmpty)
      {
        v = System.Linq.Enumerable.Empty<T>();
        return true;
      }
      return false;
    }

    public override IEqualityComparer<object> EqualityComparer(T obj)
    {
      return equalityComparer;
    }
  }
}
