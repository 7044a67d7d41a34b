/*
 * Non-generic base implementation of IType in which most capabilities default to "not supported".
 * The range, set and vector families are switched off by IsRangeType, IsSetType and IsVectorType
 * returning false, and most of their detail members throw NotImplementedException; ordering, value
 * lists, defaults and containers return null or false. Subclasses must supply IsValue and override
 * the family they support. String conversion runs FromArbitraryValue, then
 * FromArbitraryValueSimple, then StringToValue, then TryStringToValue, so overriding
 * TryStringToValue alone is enough to enable parsing. Change notifications all go through the
 * public ChangedWrapper field.
 */
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Text.RegularExpressions;

  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
  using torneTec.Common.Foundation.BasicDataStructures.Misc;

  [ComVisible(false)]
  public abstract class TypeBase : IType
  {
    /// <summary>
    /// Constructors

    /// </summary>
    protected TypeBase()
    {
    }

    /// <summary>
    /// Public properties

    /// </summary>
    public abstract bool IsValue(object v);

    /// <summary>
    /// Delegates to the non-virtual GetNameImplementation, so an override can still reach the
    /// default text.
    /// </summary>
    public virtual string GetName(string staticEnv, string dynEnv)
    {
      return GetNameImplementation(staticEnv, dynEnv);
    }
    public string GetNameImplementation(string staticEnv, string dynEnv)
    {
      var result = new StringBuilder();

      // The checks run in order, so a type that reports both IsRangeType and IsSetType is named as
      // a range.
      if (IsRangeType)
      {
        if (RangeTypeLowerBoundIncluded) result.Append("["); else result.Append("]");
        // A null bound makes ValueToString return null, which StringBuilder appends as nothing.
        // Example: null lower bound excluded, upper bound 5 included gives "], 5]".
        result.Append(ValueToString(RangeTypeLowerBound));
        result.Append(", ");
        result.Append(ValueToString(RangeTypeUpperBound));
        if (RangeTypeUpperBoundIncluded) result.Append("]"); else result.Append("[");
      }
      else if (IsSetType)
      {
        result.Append("Set(");
        IType elemType = SetTypeElementType;
        if (elemType != null)
        {
          result.Append(elemType.GetName(staticEnv, dynEnv));
        }
        result.Append(")");
      }
      else if (IsVectorType)
      {
        result.Append("Vector(");
        int minCount, maxCount;
        VectorTypeCountRange(out minCount, out maxCount);
        bool counts = false;
        // Equal minimum and maximum print the exact count, for example "3". The default range
        // 0..int.MaxValue prints nothing, and any other range prints "min:max", for example "2:5".
        if (minCount != maxCount)
        {
          if (!(minCount == 0 && maxCount == int.MaxValue))
          {
            result.Append(minCount);
            result.Append(":");
            result.Append(maxCount);
            counts = true;
          }
        }
        else
        {
          result.Append(minCount);
          counts = true;
        }
        // An element type is named only when it is the same IType reference for indices 0 to
        // minCount-1. With minCount 0 or 1 the loop does not run, so element 0 alone decides.
        // Example: exactly 3 elements, all of one type named "int", gives "Vector(3;int)".
        if (maxCount > 0)
        {
          IType firstType = VectorTypeGetElementType(0);
          if (firstType != null)
          {
            for (int i = 1; i < minCount; i++)
            {
              IType currentType = VectorTypeGetElementType(i);
              // != on interface references is reference identity, so two distinct instances
              // describing the same type count as different.
              if (firstType != currentType)
              {
                firstType = null;
                break;
              }
            }
            if (firstType != null)
            {
              if (counts)
              {
                result.Append(";");
              }
              result.Append(firstType.GetName(staticEnv, dynEnv));
            }
          }
        }
        result.Append(")");
      }
      else
      {
        // Non-structured types list their values joined with "; " through ToStringMax. A null
        // Values yields an empty name.
        var allValues = Values;
        if (allValues != null)
        {
          result.Append(allValues.Select(obj1 => ValueToString(obj1)).ToStringMax("; ", 20, "..."));
        }
      }

      return result.ToString();

    }


    /// <summary>
    /// The default type has no supertypes; assigning to this property throws.
    /// </summary>
    public virtual IEnumerable<IType> SuperTypes
    {
      get
      {
        return new EmptyEnumerable<IType>();
      }
      set
      {
        throw new Exception("Set operation not supported");
      }
    }

    /// <summary>
    /// Because this is false, GetNameImplementation never reaches the throwing RangeType getters
    /// below. A subclass that returns true must also override all four bound properties, or naming
    /// throws.
    /// </summary>
    public virtual bool IsRangeType
    {
      get
      {
        return false;
      }
    }

    public virtual object RangeTypeLowerBound
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual bool RangeTypeUpperBoundIncluded
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual object RangeTypeUpperBound
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual bool RangeTypeLowerBoundIncluded
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Likewise, a subclass returning true must override SetTypeElementType, which
    /// GetNameImplementation reads.
    /// </summary>
    public virtual bool IsSetType
    {
      get
      {
        return false;
      }
    }

    public virtual bool SetTypeIsOrderDependent
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual bool SetTypeSupportsMultipleOccurrences
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual IType SetTypeElementType
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public virtual bool SetTypeElementIsInSet(object v, object elem)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Add and remove both funnel into SetTypeAddRemoveElements with null for the unused list, so a
    /// subclass only has to override that one method.
    /// </summary>
    public virtual object SetTypeAddElements(object v, System.Collections.IList elems)
    {
      return SetTypeAddRemoveElements(v, elems, null);
    }

    public virtual object SetTypeRemoveElements(object v, System.Collections.IList elems)
    {
      return SetTypeAddRemoveElements(v, null, elems);
    }

    public virtual object SetTypeAddRemoveElements(object v, System.Collections.IList addElems, System.Collections.IList removeElems)
    {
      throw new NotImplementedException();
    }

    public virtual bool SetTypeCreate(ref object v, System.Collections.IList elems)
    {
      throw new NotImplementedException();
    }

    public virtual IEnumerable<object> SetTypeElements(object v)
    {
      throw new NotImplementedException();
    }

    public virtual bool IsVectorType
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// The default range 0..int.MaxValue stands for an unrestricted count, and
    /// GetNameImplementation omits counts in that case.
    /// </summary>
    public virtual void VectorTypeCountRange(out int minCount, out int maxCount)
    {
      minCount = 0;
      maxCount = int.MaxValue;
    }

    public virtual IType VectorTypeGetElementType(int index)
    {
      return null;
    }

    /// <summary>
    /// Ignores the value and falls back to the index-only lookup, which returns null by default.
    /// </summary>
    public virtual IType VectorTypeGetElementType(object v, int index)
    {
      return VectorTypeGetElementType(index);
    }

    public virtual int VectorTypeGetCount(object v)
    {
      throw new NotImplementedException();
    }

    public virtual object VectorTypeGetElementValue(object v, int index)
    {
      throw new NotImplementedException();
    }

    public virtual IEnumerable<object> VectorTypeGetElementValues(object v)
    {
      throw new NotImplementedException();
    }

    public virtual bool VectorTypeSetElementValue(ref object v, object elem, int index)
    {
      throw new NotImplementedException();
    }

    public virtual bool VectorTypeCreateValue(out object v, IEnumerable<object> elems)
    {
      v = null;
      return false;
    }

    /// <summary>
    /// No ordering by default: no value is smaller than another.
    /// </summary>
    public virtual bool IsSmaller(object v1, object v2)
    {
      return false;
    }

    public virtual IEnumerable<object> NextBiggerValues(object v)
    {
      return null;
    }

    public virtual IEnumerable<object> NextSmallerValues(object v)
    {
      return null;
    }

    public virtual IEnumerable<object> MaximalValues
    {
      get
      {
        return null;
      }
    }

    public virtual IEnumerable<object> MinimalValues
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// An iterator, so typeof(object) is produced afresh on each enumeration; the setter always
    /// throws.
    /// </summary>
    public virtual IEnumerable<Type> Types
    {
      get
      {
        yield return typeof(object);
      }
      set
      {
        throw new Exception("Set operation not supported");
      }
    }

    public virtual IEnumerable<object> Values
    {
      get
      {
        return null;
      }
      set
      {
        throw new Exception("Set operation not supported");
      }
    }

    public virtual IEnumerable<object> GetValues(int maxNumber)
    {
      var arr = Values;
      if (arr == null)
        return null;
      return arr.Take(maxNumber);
    }

    public virtual IEqualityComparer<object> EqualityComparer
    {
      get
      {
        return EqualityComparer<object>.Default;
      }
    }

    /// <summary>
    /// Binary rating from IsValue: 1.0 or 0.0, never a partial score.
    /// </summary>
    public virtual double RateIsValue(object v)
    {
      if (IsValue(v))
      {
        return 1.0;
      }

      return 0.0;
    }

    /// <summary>
    /// Passes "TypeBase" as the static environment and null as the dynamic one; the default
    /// three-argument overload ignores both and uses FromArbitraryValueSimple.
    /// </summary>
    public virtual bool FromArbitraryValue(ref object v)
    {
      return this.FromArbitraryValue(ref v, "TypeBase", null);
    }

    public virtual bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
    {
      return FromArbitraryValueSimple(ref v);
    }

    public virtual bool FromValueContainer(object container, out object v)
    {
      v = null;
      return false;
    }

    public virtual double RateFromValueContainer(object container)
    {
      object dummy;
      if (FromValueContainer(container, out dummy))
      {
        return 1.0;
      }

      return 0.0;
    }

    /// <summary>
    /// -1 signals a value set that cannot be enumerated; the setter throws NotImplementedException.
    /// </summary>
    public virtual int NumberOfValues
    {
      get
      {
        var arr = Values;
        if (arr == null)
          return -1;
        return arr.Count();
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// As with NumberOfValues, a null Values is accepted only when max is -1.
    /// </summary>
    public virtual bool HasInRangeNumberOfValues(long min, long max)
    {
      var arr = Values;
      if (arr == null)
        return (max == -1);
      return arr.HasInRangeCountValues(min, max);
    }

    public virtual Bool3 SupportsStringToValue()
    {
      return Bool3.Unknown;
    }

    public virtual Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
    {
      return null;
    }

    /// <summary>
    /// Throws ExceptionBase when TryStringToValue fails. With the default TryStringToValue, which
    /// always returns false, every call throws.
    /// </summary>
    public virtual object StringToValue(string s)
    {
      object result;
      if (!TryStringToValue(s, out result))
        throw new ExceptionBase("Cannot convert string to value of IType", null, this, s);
      return result;
    }

    public virtual bool TryStringToValue(string s, out object v)
    {
      v = null;
      return false;
    }

    /// <summary>
    /// Drops both environments and uses the plain parser.
    /// </summary>
    public virtual bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
    {
      return TryStringToValue(s, out v);
    }

    /// <summary>
    /// null maps to null, not to an empty string.
    /// </summary>
    public virtual string ValueToString(object o)
    {
      if (o == null)
        return null;
      return o.ToString();
    }

    public virtual string ValueToString(object o, string staticEnv, string dynEnv)
    {
      return ValueToString(o);
    }

    public virtual string Unit
    {
      get
      {
        return null;
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    public virtual bool TryGetDefaultValue(string viewName, out object defaultValue)
    {
      defaultValue = null;
      return false;
    }

    public virtual IReadSet<string> DefaultValueViewPointSet
    {
      get
      {
        return null;
      }
    }

    public virtual event VoidFunctor<object, ITypeChangedEventArgs> Changed
    {
      add
      {
        // ChangedWrapper is a public struct field; it sets itself up on the first subscription.
        ChangedWrapper.Event += value;
      }
      remove
      {
        ChangedWrapper.Event -= value;
      }
    }

    /// <summary>
    /// A no-op: the disposer is neither stored nor invoked.
    /// </summary>
    public virtual void RegisterDisposer(VoidFunctor disposer)
    {
    }

    /// <summary>
    /// Events always report this instance as sender; the overload below discards the sender it is
    /// given.
    /// </summary>
    public virtual void RaiseEvent(ITypeChangedEventArgs eA)
    {
      ChangedWrapper.RaiseEvent(this, eA);
    }

    public virtual void RaiseEvent(object sender, ITypeChangedEventArgs eA)
    {
      RaiseEvent(eA);
    }

    public virtual bool IsSelfTransactionedType()
    {
      return false;
    }

    /// <summary>
    /// Accepts v unchanged when IsValue holds. Otherwise it converts v.ToString() with
    /// StringToValue and catches any exception, including ExceptionBase from a failed parse, so
    /// that the method returns false. v changes only on success, and a null v returns false.
    /// </summary>
    public bool FromArbitraryValueSimple(ref object v)
    {
      if (IsValue(v))
        return true;

      string str = null;
      if (v != null)
        str = v.ToString();


      if (str != null)
      {
        try
        {
          v = StringToValue(str);
          return true;
        }
        catch
        {
        }
      }

      return false;
    }

    /// <summary>
    /// Shared by Changed and both RaiseEvent overloads.
    /// </summary>
    public EventWrapper<object, ITypeChangedEventArgs> ChangedWrapper;
  }
}
