/*
 * Implements the ExternalizedObjectsBase operations (property values, property types, settability,
 * children and equality comparers) by dispatching to delegates held in ExtendedDictionary tables,
 * one table per operation. Each operation has two registration methods: one assigns a delegate for
 * a single object, or for a name in the comparer case; the other installs a factory delegate that
 * maps a key to its delegate, together with a caching flag. Each override looks up the delegate
 * for its key and calls it with the object, name and extra arguments. When the lookup yields null,
 * it returns a fixed fallback instead. Object-keyed tables compare keys with the comparer fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.ExternalizedObjects
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ExternalizedObjectsSimpleLookup<T> : ExternalizedObjectsBase<T>
  {
    /// <summary>
    /// Key comparer for the object-keyed tables and the fallback result of GetEqualityComparer1.
    /// The constructor replaces null with the default comparer, so it is never null afterwards.
    /// </summary>
    IEqualityComparer<T> equalityComparer=null;
    ExtendedDictionary<T, Functor<T, String, IList, Object>> getPropertyValueFunctors=null;
    ExtendedDictionary<T, Functor<T, String, Object, IList, bool>> setPropertyValueFunctors = null;

    ExtendedDictionary<T, Functor<T, String, IList, IType>> getPropertyTypeFunctors = null;
    ExtendedDictionary<T, Functor<T, String, IType, IList, bool>> setPropertyTypeFunctors = null;
    ExtendedDictionary<T, Functor<T, String, IList, Bool3>> getPropertyIsSettableFunctors = null;
    ExtendedDictionary<T, Functor<T, String, IList, System.Collections.Generic.IEnumerable<T>>> getChildrenFunctors = null;
    ExtendedDictionary<T, Functor<T, String, System.Collections.Generic.IEnumerable<T>, IList, bool>> setChildrenFunctors = null;
    /// <summary>
    /// Keyed by comparer name rather than by object, so the string overload of
    /// InitExtendedDictionary builds it without the object comparer.
    /// </summary>
    ExtendedDictionary<String, Functor<String, IList, IEqualityComparer<T>>> getEqualityComparerFunctors = null;

    /// <summary>
    /// Builds an object-keyed table over equalityComparer, so it must run only after that field has
    /// been assigned.
    /// </summary>
    void InitExtendedDictionary<Q>(ref ExtendedDictionary<T, Q> eD)
    {
      eD = new ExtendedDictionary<T, Q>(equalityComparer, (Functor<T, Q>)null, false, false);
    }
    void InitExtendedDictionary<Q>(ref ExtendedDictionary<String, Q> eD)
    {
      eD = new ExtendedDictionary<String, Q>();
    }
    /// <summary>
    /// Fallback when no getter delegate is found. Its null result is returned as the property
    /// value, or cast to IType for the type lookup.
    /// </summary>
    Object NoMethod(T obj, String propName)
    {
      return null;
    }
    /// <summary>
    /// Per-object registration; lookups match keys with equalityComparer, so an object equal to obj
    /// under that comparer reaches the same delegate.
    /// </summary>
    public void SetGetPropertyValueFunctor(T obj, Functor<T, String, IList, Object> f)
    {
      getPropertyValueFunctors[obj] = f;
    }
    /// <summary>
    /// Installs a function from an object to its getter delegate, in place of per-object entries,
    /// and sets the table's caching flag. How the table applies the function and flag is decided
    /// inside ExtendedDictionary. The other factory overloads below follow the same pattern.
    /// </summary>
    public void SetGetPropertyValueFunctor(Functor<T, Functor<T, String, IList, Object>> f, bool cache)
    {
      getPropertyValueFunctors.SetDefaultFunction(f);
      getPropertyValueFunctors.CacheCaculatedValue = cache;
    }
    public void SetSetPropertyValueFunctor(T obj, Functor<T, String, Object, IList, bool> f)
    {
      setPropertyValueFunctors[obj] = f;
    }
    public void SetSetPropertyValueFunctor(Functor<T, Functor<T, String, Object, IList, bool>> f, bool cache)
    {
      setPropertyValueFunctors.SetDefaultFunction(f);
      setPropertyValueFunctors.CacheCaculatedValue = cache;
    }
    public void SetGetPropertyTypeFunctor(T obj, Functor<T, String, IList, IType> f)
    {
      getPropertyTypeFunctors[obj] = f;
    }
    public void SetGetPropertyTypeFunctor(Functor<T, Functor<T, String, IList, IType>> f, bool cache)
    {
      getPropertyTypeFunctors.SetDefaultFunction(f);
      getPropertyTypeFunctors.CacheCaculatedValue = cache;
    }
    public void SetSetPropertyTypeFunctor(T obj, Functor<T, String, IType, IList, bool> f)
    {
      setPropertyTypeFunctors[obj] = f;
    }
    public void SetSetPropertyTypeFunctor(Functor<T, Functor<T, String, IType, IList, bool>> f, bool cache)
    {
      setPropertyTypeFunctors.SetDefaultFunction(f);
      setPropertyTypeFunctors.CacheCaculatedValue = cache;
    }
    public void SetGetPropertyIsSettableFunctor(T obj, Functor<T, String, IList, Bool3> f)
    {
      getPropertyIsSettableFunctors[obj] = f;
    }
    public void SetGetPropertyIsSettableFunctor(Functor<T, Functor<T, String, IList, Bool3>> f, bool cache)
    {
      getPropertyIsSettableFunctors.SetDefaultFunction(f);
      getPropertyIsSettableFunctors.CacheCaculatedValue = cache;
    }
    public void SetGetChildrenFunctor(T obj, Functor<T, String, IList, System.Collections.Generic.IEnumerable<T>> f)
    {
      getChildrenFunctors[obj] = f;
    }
    public void SetGetChildrenFunctor(Functor<T, Functor<T, String, IList, System.Collections.Generic.IEnumerable<T>>> f, bool cache)
    {
      getChildrenFunctors.SetDefaultFunction(f);
      getChildrenFunctors.CacheCaculatedValue = cache;
    }
    public void SetSetChildrenFunctor(T obj, Functor<T, String, System.Collections.Generic.IEnumerable<T>, IList, bool> f)
    {
      setChildrenFunctors[obj] = f;
    }
    public void SetSetChildrenFunctor(Functor<T, Functor<T, String, System.Collections.Generic.IEnumerable<T>, IList, bool>> f, bool cache)
    {
      setChildrenFunctors.SetDefaultFunction(f);
      setChildrenFunctors.CacheCaculatedValue = cache;
    }
    /// <summary>
    /// Comparer delegates are keyed by name, the same string later passed to GetEqualityComparer1
    /// as equalName.
    /// </summary>
    public void SetGetEqualityComparerFunctor(String name, Functor<String, IList, IEqualityComparer<T>> f)
    {
      getEqualityComparerFunctors[name] = f;
    }
    public void SetGetEqualityComparerFunctor(Functor<String, Functor<String, IList, IEqualityComparer<T>>> f, bool cache)
    {
      getEqualityComparerFunctors.SetDefaultFunction(f);
      getEqualityComparerFunctors.CacheCaculatedValue = cache;
    }
    public ExternalizedObjectsSimpleLookup()
        : this((IEqualityComparer<T>)null)
    {
    }
    public ExternalizedObjectsSimpleLookup(IEqualityComparer<T> equalityComparer)
    {
      // The comparer is settled before any table is built because InitExtendedDictionary reads
      // this field; building the tables first would hand them the field's initial null.
      if (equalityComparer == null)
        equalityComparer = EqualityComparer<T>.Default;
      this.equalityComparer = equalityComparer;
      InitExtendedDictionary(ref this.getPropertyValueFunctors);
      InitExtendedDictionary(ref this.setPropertyValueFunctors);
      InitExtendedDictionary(ref this.getPropertyTypeFunctors);
      InitExtendedDictionary(ref this.setPropertyTypeFunctors);
      InitExtendedDictionary(ref this.getPropertyIsSettableFunctors);
      InitExtendedDictionary(ref this.getChildrenFunctors);
      InitExtendedDictionary(ref this.setChildrenFunctors);
      InitExtendedDictionary(ref this.getEqualityComparerFunctors);
    }

    /// <summary>
    /// The delegate receives the object back along with propName and addArgs; with no delegate the
    /// result is null.
    /// </summary>
    public override Object GetPropertyValue1(T obj, String propName, IList addArgs)
    {
      var func = this.getPropertyValueFunctors[obj];
      if (func != null)
      {
        return func(obj, propName, addArgs);
      }
      else
        return NoMethod(obj, propName);
    }
    /// <summary>
    /// Without a delegate the setter returns false and obj is left unchanged.
    /// </summary>
    public override bool SetPropertyValue1(T obj, String propName, Object value, IList addArgs)
    {
      var func = this.setPropertyValueFunctors[obj];
      if (func != null)
      {
        return func(obj, propName, value, addArgs);
      }
      else
        return false;
    }
    /// <summary>
    /// With no delegate the result is null, since NoMethod's null stays null after the cast to
    /// IType.
    /// </summary>
    public override IType GetPropertyType1(T obj, String propName, IList addArgs)
    {
      var func = this.getPropertyTypeFunctors[obj];
      if (func != null)
      {
        return func(obj, propName, addArgs);
      }
      else
        return NoMethod(obj, propName) as IType;
    }
    public override bool SetPropertyType1(T obj, String propName, IType type, IList addArgs)
    {
      var func = this.setPropertyTypeFunctors[obj];
      if (func != null)
      {
        return func(obj, propName, type, addArgs);
      }
      else
        return false;
    }

    /// <summary>
    /// With no delegate, settability is reported as Bool3.Unknown rather than False.
    /// </summary>
    public override Bool3 GetPropertyIsSettable1(T obj, String propName, IList addArgs)
    {
      var func = this.getPropertyIsSettableFunctors[obj];
      if (func != null)
      {
        return func(obj, propName, addArgs);
      }
      else
        return Bool3.Unknown;
    }

    /// <summary>
    /// hierName is passed through to the delegate. With no delegate the fallback is a new empty
    /// sequence, not null.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<T> GetChildren1(T obj, String hierName, IList addArgs)
    {
      var func = this.getChildrenFunctors[obj];
      if (func != null)
      {
        return func(obj, hierName, addArgs);
      }
      else
        return new EmptyEnumerable<T>();
    }

    public override bool SetChildren1(T obj, String hierName, System.Collections.Generic.IEnumerable<T> children, IList addArgs)
    {
      var func = this.setChildrenFunctors[obj];
      if (func != null)
      {
        return func(obj, hierName, children, addArgs);
      }
      else
        return false;
    }

    /// <summary>
    /// With no delegate for equalName, this falls back to the constructor's comparer, the same one
    /// that keys the object tables.
    /// </summary>
    public override IEqualityComparer<T> GetEqualityComparer1(String equalName, IList addArgs)
    {
      var func = this.getEqualityComparerFunctors[equalName];
      if (func != null)
      {
        return func(equalName, addArgs);
      }
      else
        return this.equalityComparer;
    }
  }
}
