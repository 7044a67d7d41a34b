/*
 * Describes a value that must be one of the items returned by a relation of the model object,
 * named through a getter that also receives the two environment strings. FromArbitraryValue
 * accepts a related T unchanged and otherwise parses a string through TryStringToValue, which
 * returns the first related item whose name matches.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper
{
  /// <summary>
  /// A type which has a relation to a set within the complete model
  /// </summary>
  /// <typeparam name="T">Type of the model</typeparam>
  internal sealed class SetElementsType<T> : OtherType<T, T>
  {
    private readonly Functor<T, IEnumerable<T>> relation;
    private readonly Functor<T, T, string, string, string> valueGetterFunc;
    private readonly bool incompleteMatch;

    internal SetElementsType(
      Functor<T, IEnumerable<T>> relation,
      Functor<T, T, string, string, string> valueGetterFunc,
      bool incompleteMatch)
    {
      this.relation = relation;
      this.valueGetterFunc = valueGetterFunc;
      this.incompleteMatch = incompleteMatch;
    }

    public override IEnumerable<T> Values(T obj)
    {
      return relation(obj);
    }

    public override string ValueToString(T obj, T v, string staticEnv, string dynEnv)
    {
      // With no getter set, every value converts to null.
      return valueGetterFunc?.Invoke(obj, v, staticEnv, dynEnv);
    }

    public override bool FromArbitraryValue(T obj, ref object o, string staticEnv, string dynEnv)
    {
      // A T passes unchanged when it is among the related values.
      if (o is T t && Values(obj)?.Contains(t) == true)
      {
        return true;
      }
      T ret;
      // Anything that is neither a related T nor a string reaches here as null and fails.
      if (TryStringToValue(obj, o as string, out ret, staticEnv, dynEnv))
      {
        o = ret;
        return true;
      }
      return false;
    }

    public override bool TryStringToValue(T obj, string s, out T v, string staticEnv, string dynEnv)
    {
      v = default(T);
      if (!string.IsNullOrEmpty(s))
      {
        var vals = Values(obj);
        if (vals != null)
        {
          var val = vals.FirstOrDefault(i =>
          {
            string sVal = valueGetterFunc(obj, i, staticEnv, dynEnv);
            // The choice between exact and prefix matching is made by the whole condition. An item
            // with an empty name, or a type without incompleteMatch, needs exact equality;
            // otherwise a prefix is enough, so "Ab" selects "Abc" with incompleteMatch set.
            return string.IsNullOrEmpty(sVal) || !incompleteMatch ? s.Equals(sVal) :
              sVal.StartsWith(s, System.StringComparison.InvariantCulture);
          });
          // The first match in relation order wins; later matches are ignored.
          if (val != null)
          {
            v = val;
            return true;
          }
        }
      }
      return false;
    }
  }
}
