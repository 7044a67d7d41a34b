/*
 * Computes a value for each node of a forest from a base property, inheriting from descendants
 * when a node's own base value is not valid. A node whose validity functor gives anything but
 * False gets NewValueFunctor(node, baseValue). Otherwise its children are searched depth first,
 * and the first child that turns out valid supplies a result that NewInheritedFunctor adapts to
 * the parent. If no child is valid, NewInvalidFunctor gives the result. Every result is cached per
 * node together with its validity. A change of the base property or of the forest clears the whole
 * cache and raises this property's event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class InheritProperty<T, M, R> : SimpleProperty<T, R>
  {
    private IProperty<T, M> m_BaseProperty;
    private IFunction<T, M> m_BasePropertyFunction;
    private Functor<T, M, bool> m_IsValidFunctorSimple;
    private Functor<T, M, Bool3> m_IsValidFunctor;
    private IForest<T> m_Forest;
    private Functor<T, M, R> m_NewValueFunctor;
    private Functor<T, M, R, R> m_NewInheritedFunctor;
    private Functor<T, M, R> m_NewInvalidFunctor;
    private IEqualityComparer<T> m_EqualityComparer;
    private VoidFunctor<Object, PropertyChangedEventArgs<T, M>> propertyEventHandler;
    private VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> forestEventHandler;
    /// <summary>
    /// Maps each node, compared with m_EqualityComparer, to its validity and result; both valid and
    /// invalid results are kept. Every access is done under a lock on the dictionary.
    /// </summary>
    private ExtendedDictionary<T, Pair<Bool3, R>> m_FinalCache;


    /// <summary>
    /// Returns true for any cached entry, including one stored as invalid, so such a node is not
    /// searched again until the cache is cleared.
    /// </summary>
    private bool InFinalCache(ref Bool3 isValid, ref R r, T t)
    {
      lock (m_FinalCache)
      {
        if (!m_FinalCache.ContainsKey(t))
        {
          return false;
        }
        Pair<Bool3, R> element = m_FinalCache[t];
        isValid = element.First;
        r = element.Second;
      }
      return true;
    }

    private void InsertInFinalCache(T t, Bool3 isValid, R r)
    {
      // A null node is never cached, so its value is worked out again on every call.
      if (null == t)
      {
        return;
      }
      lock (m_FinalCache)
      {
        m_FinalCache[t] = new Pair<Bool3, R>(isValid, r);
      }
    }

    public IProperty<T, M> BaseProperty
    {
      get { return m_BaseProperty; }
      private set
      {
        // Same pattern as InheritSeqProperty.BaseProperty: unhook from the old property first.
        if (m_BaseProperty != null)
        {
          m_BaseProperty.Changed -= propertyEventHandler;
          propertyEventHandler = null;
        }
        DisposableBase.ReplaceAndReferenceCount(ref m_BaseProperty, value);
        if (m_BaseProperty != null)
        {
          // The getter function is kept separately and read again in PropertyEventHandler whenever
          // the base property changes.
          m_BasePropertyFunction = m_BaseProperty.GetterFunction;
          propertyEventHandler =
            EventHandlerHelper.Create<Object, PropertyChangedEventArgs<T, M>, InheritProperty<T, M, R>>(PropertyEventHandler, this);
          m_BaseProperty.Changed += propertyEventHandler;
        }
        else
          m_BasePropertyFunction = null;
      }
    }

    public Functor<T, M, bool> IsValidFunctor
    {
      get
      {
        return m_IsValidFunctorSimple;
      }
      // The bool functor is wrapped into a Bool3 functor, and only the Bool3 form is used when
      // values are computed. SetIsValidFunctor replaces that form without touching
      // m_IsValidFunctorSimple, so the getter can then return a functor that is no longer in use.
      set
      {
        m_IsValidFunctorSimple = value;
        m_IsValidFunctor = delegate (T t, M m) { return new Bool3(value(t, m)); };
      }
    }

    public void SetIsValidFunctor(Functor<T, M, Bool3> isValidFunctor)
    {
      m_IsValidFunctor = isValidFunctor;
    }

    public IForest<T> Forest
    {
      get { return m_Forest; }
      private set
      {
        if (m_Forest != null)
        {
          m_Forest.Changed -= forestEventHandler;
          forestEventHandler = null;
        }
        DisposableBase.ReplaceAndReferenceCount(ref m_Forest, value);
        if (m_Forest != null)
        {
          forestEventHandler =
            EventHandlerHelper.Create<IForest<T>, ForestChangedEventArgs<T>, InheritProperty<T, M, R>>(ForestEventHandler, this);
          m_Forest.Changed += forestEventHandler;
        }
      }
    }

    public Functor<T, M, R> NewValueFunctor
    {
      get { return m_NewValueFunctor; }
      set { m_NewValueFunctor = value; }
    }

    public Functor<T, M, R, R> NewInheritedFunctor
    {
      get { return m_NewInheritedFunctor; }
      set
      {
        if (null == value)
        {
          // With null, the parent takes its child's result unchanged.
          m_NewInheritedFunctor = delegate(T t, M m, R r) { return r; };
          return;
        }
        m_NewInheritedFunctor = value;
      }
    }

    public Functor<T, M, R> NewInvalidFunctor
    {
      get { return m_NewInvalidFunctor; }
      set { m_NewInvalidFunctor = value; }
    }



    private void Init(IProperty<T, M> baseProperty, IForest<T> forest, Functor<T, M, R> newValue, Functor<T, M, R> newInvalid, IEqualityComparer<T> eqComparer)
    {
      // Installs the identity inheritance first; callers can replace it afterwards through the
      // property.
      NewInheritedFunctor = null;
      BaseProperty = baseProperty;
      Forest = forest;
      NewValueFunctor = newValue;
      NewInvalidFunctor = newInvalid;
      m_EqualityComparer = eqComparer;
      m_FinalCache = new ExtendedDictionary<T,Pair<Bool3,R>>(eqComparer, null, false, false);
      SetGetterFunction(Apply);
    }

    public InheritProperty(IProperty<T, M> baseProperty,
                           Functor<T, M, bool> isValid,
                           IForest<T> forest,
                           Functor<T, M, R> newValue,
                           Functor<T, M, R> newInvalid,
                           IEqualityComparer<T> eqComparer)
    {
      IsValidFunctor = isValid;
      Init(baseProperty, forest, newValue, newInvalid, eqComparer);
    }

    /// <summary>
    /// Create is the only way to pass a Bool3 validity functor, because the constructor that takes
    /// one is private.
    /// </summary>
    public static InheritProperty<T, M, R> Create(IProperty<T, M> baseProperty,
                                                  Functor<T, M, Bool3> isValid,
                                                  IForest<T> forest,
                                                  Functor<T, M, R> newValue,
                                                  Functor<T, M, R> newInvalid,
                                                  IEqualityComparer<T> eqComparer)
    {
      return new InheritProperty<T, M, R>(baseProperty, isValid, forest, newValue, newInvalid, eqComparer);
    }

    private InheritProperty(IProperty<T, M> baseProperty,
                           Functor<T, M, Bool3> isValid,
                           IForest<T> forest,
                           Functor<T, M, R> newValue,
                           Functor<T, M, R> newInvalid,
                           IEqualityComparer<T> eqComparer)
    {
      SetIsValidFunctor(isValid);
      Init(baseProperty, forest, newValue, newInvalid, eqComparer);
    }

    public static void PropertyEventHandler(Object prop, PropertyChangedEventArgs<T, M> eA, InheritProperty<T, M, R> inheritProperty)
    {
      lock (inheritProperty.m_FinalCache)
      {
        inheritProperty.m_FinalCache.Clear();
      }
      // The getter function is read again because the change may have replaced it.
      inheritProperty.m_BasePropertyFunction = inheritProperty.m_BaseProperty.GetterFunction;
      inheritProperty.RaiseEvent(null);
    }


    public static void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA, InheritProperty<T, M, R> inheritProperty)
    {
      ExtendedDictionary<T, Pair<Bool3, R>> finalCache = inheritProperty.m_FinalCache;
      // m_FinalCache is null after Dispose, so a late forest event does nothing.
      if (null != finalCache)
      {
        lock (finalCache)
        {
          finalCache.Clear();
        }
        inheritProperty.RaiseEvent(null);
      }
    }

    private bool IsElementCalculated(ref Bool3 isValid, ref R r, ref M m, T t)
    {
      if (InFinalCache(ref isValid, ref r, t))
      {
        return true;
      }
      // The base value is computed only on a cache miss; on a hit, m stays default(M).
      m = m_BasePropertyFunction.Apply(t);
      Bool3 b = m_IsValidFunctor(t, m);
      // Any result other than False, including one that is neither true nor false, is cached with
      // its own validity. CalculateValueRec still reports only IsTrue as valid, so such a node
      // passes its value up but does not satisfy a parent's search.
      if (!b.IsFalse)
      {
        r = NewValueFunctor(t, m);
        InsertInFinalCache(t, b, r);
        isValid = b;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Example: A has an invalid base value and children B (invalid, no children) and C (valid). B
    /// gets NewInvalidFunctor and is cached False. C gets NewValueFunctor(C, mC) and is cached
    /// True. A then gets NewInheritedFunctor(A, mA, that value) and is cached True.
    /// </summary>
    private bool CalculateValueRec(ref R r, T t, SetSupportingNull<T> visitedSet)
    {
      M m = default(M);
      Bool3 isValid = Bool3.False;
      if (IsElementCalculated(ref isValid, ref r, ref m, t))
      {
        return isValid.IsTrue;
      }
      else if (!visitedSet.IsIn(t))
      {
        visitedSet.Add(t);
        // Children are tried in the order the forest returns them, and the search stops at the
        // first valid one.
        foreach (T child in Forest.Children(t))
        {
          if (CalculateValueRec(ref r, child, visitedSet))
          {
            r = NewInheritedFunctor(t, m, r);
            InsertInFinalCache(t, Bool3.True, r);
            return true;
          }
        }
        // Taking t off the path again lets another branch of the same search reach it, though its
        // invalid result is already cached by then.
        visitedSet.Remove(t);
      }
      // This is reached when no child is valid or t is already on the path. The result is cached
      // as invalid, so later calls return it without searching.
      r = NewInvalidFunctor(t, m);
      InsertInFinalCache(t, Bool3.False, r);
      return false;
    }

    private R Apply(T t)
    {
      R result = default(R);
      // Each top-level call starts with an empty visited set that uses the same comparer as the
      // cache.
      Set<T> setT = new Set<T>(m_EqualityComparer);
      SetSupportingNull<T> setSupportingNullT = new SetSupportingNull<T>(setT, setT);
      CalculateValueRec(ref result, t, setSupportingNullT);
      return result;
    }

    public override void Dispose()
    {
      // Going through the property setters unhooks the event handlers and releases the base
      // property and forest before the cache is dropped.
      BaseProperty = null;
      IsValidFunctor = null;
      Forest = null;
      NewValueFunctor = null;
      NewInvalidFunctor = null;
      if (null != m_FinalCache)
      {
        m_FinalCache.Clear();
        m_FinalCache = null;
      }
      base.Dispose();
    }

    public override string ToString()
    {
      // The text holds only the debug id and tag, with no values or cache contents.
      StringBuilder sB = new StringBuilder();
      sB.Append("InheritProperty(");
      sB.Append(DebugHelper.GetDebugId(this));
      sB.Append(", ");
      sB.Append(DebugHelper.GetDebugTag(this));
      sB.Append(")");
      return sB.ToString();
    }
  }
}
