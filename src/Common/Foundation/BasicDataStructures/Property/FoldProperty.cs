/*
 * Derives a property of a T from a property of T1: it pulls a sequence of T1 elements out of each
 * T and folds the folded property's per-element results into one R. Apply and ValueType walk that
 * sequence the same way. They start an accumulator from the first element and feed each later
 * element to an add-functor until one returns false or the sequence ends, then extract the result.
 * The default accumulators keep a value only while every element agrees, and
 * SetGatherAllAccumulatorFunctors replaces them with a count table and caller-supplied combiners.
 * Settable, Set and GetIndividualAdditionalInformation walk the same sequence with fixed rules,
 * and the folded property's change events are re-raised through ChangedWrapper's connect hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections;



using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class FoldProperty<T, T1, R, R1>:SimpleProperty<T,R>
  {
    /// <summary>
    /// The source property whose getter, setter, settable, type and additional-information
    /// functions are applied to each extracted element.
    /// </summary>
    IProperty<T1, R1> m_FoldedProperty;
    /// <summary>
    /// Maps a T to the elements to fold; a null result makes Apply return ExceptionValue, Set and
    /// Settable return false, and ValueType and individual information return null.
    /// </summary>
    Functor<T, IEnumerable<T1>> m_ValueExtractorFunctor;

    /// <summary>
    /// Used when the constructor gets no extractor; it only yields elements when T itself is an
    /// IEnumerable&lt;T1&gt;, otherwise the `as` cast gives null.
    /// </summary>
    IEnumerable<T1> DefaultValueExtractor(T t)
    {
      return t as IEnumerable<T1>;
    }
    /// <summary>
    /// Returned by Apply when the extractor gives null, the folded property has no getter, or the
    /// sequence is empty.
    /// </summary>
    R m_ExceptionValue;
    public R ExceptionValue
    {
      get 
      { 
        return m_ExceptionValue; 
      }
      set 
      { 
        m_ExceptionValue=value; 
      }

    }


    

    /// <summary>
    /// Builds the starting accumulator from the first element's type and value; Apply passes the
    /// result by ref to AddToAccumulatorFunctor for every later element.
    /// </summary>
    Functor<IType, R1, object> m_CreateAccumulatorFunctor;
    public Functor<IType, R1, object> CreateAccumulatorFunctor
    {
      get 
      { 
        return m_CreateAccumulatorFunctor; 
      }
      set 
      { 
        m_CreateAccumulatorFunctor=value; 
      }

    }
    /// <summary>
    /// Updates the accumulator in place; returning false stops the fold at once, and whatever the
    /// accumulator then holds is extracted as the result.
    /// </summary>
    FunctorR<object, IType, R1, bool> m_AddToAccumulatorFunctor;
    public FunctorR<object, IType, R1, bool> AddToAccumulatorFunctor
    {
      get 
      { 
        return m_AddToAccumulatorFunctor; 
      }
      set 
      { 
        m_AddToAccumulatorFunctor=value; 
      }

    }
    Functor<object,R> m_ExtractFromAccumulatorFunctor;
    public Functor<object,R> ExtractFromAccumulatorFunctor
    {
      get 
      { 
        return m_ExtractFromAccumulatorFunctor; 
      }
      set 
      { 
        m_ExtractFromAccumulatorFunctor=value; 
      }

    }

    /// <summary>
    /// Used only by ValueType; when this or AddToTypeAccumulatorFunctor is null, the value
    /// accumulator functors are used in its place.
    /// </summary>
    Functor<IType, R1, object> m_CreateTypeAccumulatorFunctor;
    public Functor<IType, R1, object> CreateTypeAccumulatorFunctor
    {
      get 
      { 
        return m_CreateTypeAccumulatorFunctor; 
      }
      set 
      { 
        m_CreateTypeAccumulatorFunctor=value; 
      }

    }
    FunctorR<object, IType, R1, bool> m_AddToTypeAccumulatorFunctor;
    public FunctorR<object, IType, R1, bool> AddToTypeAccumulatorFunctor
    {
      get 
      { 
        return m_AddToTypeAccumulatorFunctor; 
      }
      set 
      { 
        m_AddToTypeAccumulatorFunctor=value; 
      }

    }
    Functor<object, IType> m_ExtractFromTypeAccumulatorFunctor;
    public Functor<object, IType> ExtractFromTypeAccumulatorFunctor
    {
      get 
      { 
        return m_ExtractFromTypeAccumulatorFunctor; 
      }
      set 
      { 
        m_ExtractFromTypeAccumulatorFunctor=value; 
      }

    }

    /// <summary>
    /// Type create/add functors are set to null so that ValueType falls back to the value functors
    /// and builds the same count table, from which only the type is read.
    /// </summary>
    public void SetGatherAllAccumulatorFunctors(Functor<IFunction<TypedValue<object>,int>,IType> combineTypeFunctor, Functor<IFunction<TypedValue<object>,int>,R> combineFunctor)
    {
      CreateAccumulatorFunctor = new Functor<IType, R1, object>(CreateAccumulatorGatherAll);
      AddToAccumulatorFunctor = new FunctorR<object, IType, R1, bool>(AddToAccumulatorGatherAll);
      ExtractFromAccumulatorFunctor = GetExtractFromAccumulatorGatherAll(combineFunctor);
      CreateTypeAccumulatorFunctor = null;
      AddToTypeAccumulatorFunctor = null;
      ExtractFromTypeAccumulatorFunctor = GetExtractTypeFromAccumulatorGatherAll(combineTypeFunctor);
    }

    /// <summary>
    /// A null foldedProperty fails with NullReferenceException at the SetterFunction check below.
    /// </summary>
    public FoldProperty(IProperty<T1, R1> foldedProperty, Functor<T, IEnumerable<T1>> valueExtractorFunctor)
    {
      m_FoldedProperty = foldedProperty;
      if(valueExtractorFunctor == null)
      {
        valueExtractorFunctor = new Functor<T, IEnumerable<T1>>(this.DefaultValueExtractor);
      }
      m_ValueExtractorFunctor = valueExtractorFunctor;
      
      m_CreateAccumulatorFunctor = new Functor<IType, R1, object>(CreateAccumulatorDefault);
      m_AddToAccumulatorFunctor = new FunctorR<object, IType, R1, bool>(AddToAccumulatorDefault);
      m_ExtractFromAccumulatorFunctor = new Functor<object, R>(ExtractFromAccumulatorDefault);
      m_CreateTypeAccumulatorFunctor = new Functor<IType, R1, object>(CreateTypeAccumulatorDefault);
      m_AddToTypeAccumulatorFunctor = new FunctorR<object, IType, R1, bool>(AddToTypeAccumulatorDefault);
      m_ExtractFromTypeAccumulatorFunctor = new Functor<object, IType>(ExtractFromTypeAccumulatorDefault);


      this.ChangedWrapper.ConnectFunctor = new VoidFunctor<object>(this.Connect);
      this.ChangedWrapper.UnConnectFunctor = new VoidFunctor<object>(this.UnConnect);
  
      SetGetterFunction(new Functor<T, R>(this.Apply));

      // Set is installed only when the folded property can be set, so this property has no setter
      // otherwise.
      if(foldedProperty.SetterFunction != null)
      {
        SetSetterFunction(new Functor<Pair<T,R>, bool>(this.Set));
      }
      SetSettableFunction(new Functor<T, Bool3>(this.Settable));
      SetValueTypeFunction(new Functor<T, IType>(this.ValueType));

      // Names not set on this property fall through to the folded property's AdditionalInformation
      // through the dictionary's default function.
      ExtendedDictionary<string, object> dict = new ExtendedDictionary<string, object>();
      dict.SetDefaultFunction(delegate(string name)
      {
        return m_FoldedProperty.AdditionalInformation(name);
      });
      AdditionalInformationFunctor=new Functor<string, object>(dict.Apply);
      SetAdditionalInformationFunctor=new Functor<string, object, bool>(dict.Set);


      if(foldedProperty.IndividualAdditionalInformationFunction != null)
      {
        SetIndividualAdditionalInformationFunction(
          new Functor<Pair<T, string>, object>(this.GetIndividualAdditionalInformation));
      }
    }

    /// <summary>
    /// Installed as ChangedWrapper's connect hook; it subscribes to the folded property's Changed
    /// event, and UnConnect removes the same handler.
    /// </summary>
    private void Connect(object dummy)
    {
      m_FoldedProperty.Changed+=new VoidFunctor<object,PropertyChangedEventArgs<T1,R1>>(this.FoldedPropertyEventHandler);
    }

    private void UnConnect(object dummy)
    {
      m_FoldedProperty.Changed-=new VoidFunctor<object,PropertyChangedEventArgs<T1,R1>>(this.FoldedPropertyEventHandler);
    }
    /// <summary>
    /// Passes null event args rather than mapping the changed T1 back to the T values that contain
    /// it.
    /// </summary>
    private void FoldedPropertyEventHandler(object sender, PropertyChangedEventArgs<T1,R1> eA)
    {
      // changes have some effect
      RaiseEvent((PropertyChangedEventArgs<T,R>)null);
    }

    /// <summary>
    /// The default value accumulator is simply the first element's value.
    /// </summary>
    public static object CreateAccumulatorDefault(IType type, R1 v)
    {
      return v;
    }

    /// <summary>
    /// Stores the first element's type; since AddToTypeAccumulatorDefault always returns false,
    /// ValueType stops at the second element and returns the first type, e.g. types A then B give
    /// A.
    /// </summary>
    public static object CreateTypeAccumulatorDefault(IType type, R1 v)
    {
      return type;
    }

    /// <summary>
    /// The dictionary's default function returns 0, so a key not yet present reads as 0 and the
    /// increment in AddToAccumulatorGatherAll counts it as 1.
    /// </summary>
    public static object CreateAccumulatorGatherAll(IType type, R1 v)
    {
      object accumulator = new ExtendedDictionary<TypedValue<object>, int>((IEqualityComparer<TypedValue<object>>)null, delegate(TypedValue<object> p) {return 0;}, true, false);
      AddToAccumulatorGatherAll(ref accumulator, type, v);
      return accumulator;
    }

    /// <summary>
    /// Keeps the accumulator while values are equal by object.Equals; on the first mismatch it sets
    /// null and returns false, so Apply returns default(R). Values 3, 3, 4 give 3 after the second
    /// element, then default(R) at the third.
    /// </summary>
    public bool AddToAccumulatorDefault(ref object accumulator, IType type, R1 v)
    {
      if(!object.Equals(accumulator,v))
      {
        accumulator = null;
        return false;
      }
      return true;
    }

    public bool AddToTypeAccumulatorDefault(ref object accumulator, IType type, R1 v)
    {
      return false;
    }

    /// <summary>
    /// Counts each distinct (type, value) pair and never stops the fold; values 5, 5, 7 of one type
    /// give {5: 2, 7: 1}.
    /// </summary>
    public static bool AddToAccumulatorGatherAll(ref object accumulator, IType type, R1 v)
    {
      TypedValue<object> key = new TypedValue<object>(type, v);
      ExtendedDictionary<TypedValue<object>,int> dict=(ExtendedDictionary<TypedValue<object>,int>)accumulator;
      dict[key]=dict[key]+1;
      return true;
    }

    /// <summary>
    /// A non-null accumulator is cast straight to R, so the folded R1 values must be castable to R.
    /// </summary>
    public static R ExtractFromAccumulatorDefault(object accumulator)
    {
      if(accumulator==null)
      {
        return default(R);
      }
      return (R)accumulator;
    }

    public static IType ExtractFromTypeAccumulatorDefault(object accumulator)
    {
      return (IType)accumulator;
    }


    /// <summary>
    /// With one distinct pair its value is returned regardless of its count (5, 5 gives 5); with
    /// several pairs the whole count table goes to combineFunctor.
    /// </summary>
    public static Functor<object, R> GetExtractFromAccumulatorGatherAll(Functor<IFunction<TypedValue<object>,int>, R> combineFunctor)
    {
      return new Functor<object, R>(delegate(object accumulator)
      {
        ExtendedDictionary<TypedValue<object>,int> dict=(ExtendedDictionary<TypedValue<object>,int>)accumulator;
        if(dict.Count == 1)
        {
          return (R) dict.Keys.AccessIndex(0).Value;
        }
        return combineFunctor.Invoke(dict);
      });
    }

    /// <summary>
    /// Same rule as the value extractor, but reads the Type of the single pair or asks
    /// combineFunctor for a type.
    /// </summary>
    public static Functor<object, IType> GetExtractTypeFromAccumulatorGatherAll(Functor<IFunction<TypedValue<object>,int>, IType> combineFunctor)
    {
      return new Functor<object, IType>(delegate(object accumulator)
      {
        ExtendedDictionary<TypedValue<object>,int> dict=(ExtendedDictionary<TypedValue<object>,int>)accumulator;
        if(dict.Count == 1)
        {
          return dict.Keys.AccessIndex(0).Type;
        }
        return combineFunctor.Invoke(dict);
      });
    }

    private object CreateAccumulator(IType type, R1 v)
    {
      return this.m_CreateAccumulatorFunctor.Invoke(type, v);
    }
    private bool AddToAccumulator(ref object accumulator, IType type, R1 v)
    {
      return this.m_AddToAccumulatorFunctor.Invoke(ref accumulator, type, v);
    }
    private R ExtractFromAccumulator(object accumulator)
    {
      return this.m_ExtractFromAccumulatorFunctor.Invoke(accumulator);
    }

    /// <summary>
    /// Falling back to the value functor when no type functor is set is how gather-all mode builds
    /// one shared table for ValueType.
    /// </summary>
    private object CreateTypeAccumulator(IType type, R1 v)
    {
      Functor<IType, R1, object> functor = CreateTypeAccumulatorFunctor;
      if(functor!=null)
      {
        return functor.Invoke(type, v);
      }
      return CreateAccumulator(type, v);
    }
    private bool AddToTypeAccumulator(ref object accumulator, IType type, R1 v)
    {
      FunctorR<object, IType, R1, bool> functor = AddToTypeAccumulatorFunctor;
      if(functor!=null)
      {
        return functor.Invoke(ref accumulator, type, v);
      }
      return AddToAccumulator(ref accumulator, type, v);
    }

    private IType ExtractFromTypeAccumulator(object accumulator)
    {
      return this.m_ExtractFromTypeAccumulatorFunctor.Invoke(accumulator);
    }

    /// <summary>
    /// Returns the information for the name only when all elements report equal values
    /// (object.Equals); it returns null on the first difference, on a null extractor result or on
    /// an empty sequence.
    /// </summary>
    private object GetIndividualAdditionalInformation(Pair<T, string> p)
    {
      T t=p.First;
      IEnumerable<T1> v=m_ValueExtractorFunctor.Invoke(t);
      if(v==null)
      {
        return null;
      }

      IFunction<Pair<T1,string>,object> foldFunc = m_FoldedProperty.IndividualAdditionalInformationFunction;
      object result = null;
      bool first=true;
      foreach(T1 t1 in v)
      {
        object o = foldFunc.Apply(FTuple.Get(t1, p.Second));
        if(first)
        {
          first=false;
          result=o;
        }
        else
        {
          if(!object.Equals(result, o))
          {
            return null;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Element types come from the folded ValueTypeFunction, or are null for every element when it
    /// has none.
    /// </summary>
    public R Apply(T t)
    {
      IEnumerable<T1> v=m_ValueExtractorFunctor.Invoke(t);
      if(v==null)
      {
        return m_ExceptionValue;
      }
      IFunction<T1,R1> foldFunc = m_FoldedProperty.GetterFunction;
      if(foldFunc==null)
      {
        return m_ExceptionValue;
      }
      Functor<T1,IType> typeFunctor=new Functor<T1,IType>(delegate(T1 t1) {return null;});
      IFunction<T1,IType> foldTypeFunc = m_FoldedProperty.ValueTypeFunction;
      if(foldTypeFunc!=null)
      {
        typeFunctor = new Functor<T1, IType>(foldTypeFunc.Apply);
      }

      bool first=true;
      object accumulated=null;
      foreach(T1 t1 in v)
      {
        R1 r1 = foldFunc.Apply(t1);
        IType type = typeFunctor.Invoke(t1);
        if(first)
        {
          first = false;
          // The first element only creates the accumulator; the continue skips adding it a second
          // time.
          accumulated = CreateAccumulator(type, r1);
          continue;
        }

        // A false from the add-functor ends the fold early with the partial accumulator.
        if(!AddToAccumulator(ref accumulated, type, r1))
        {
          return ExtractFromAccumulator(accumulated);
        }
      }
      // Still first means the sequence was empty.
      if(first)
      {
        return m_ExceptionValue;
      }
      return ExtractFromAccumulator(accumulated);
    }

    /// <summary>
    /// Unknown when the folded property has no settable function; otherwise the Bool3 AND of every
    /// element, stopping at the first False. An empty sequence gives True.
    /// </summary>
    public Bool3 Settable(T t)
    {
      IFunction<T1,Bool3> foldFunc = m_FoldedProperty.SettableFunction;
      if(foldFunc==null)
      {
        return Bool3.Unknown;
      }

      IEnumerable<T1> v=m_ValueExtractorFunctor.Invoke(t);
      if(v==null)
      {
        return Bool3.False;
      }
      Bool3 val=Bool3.True;
      foreach(T1 t1 in v)
      {
        val &= foldFunc.Apply(t1);
        if(val.IsFalse)
        {
          return Bool3.False;
        }
      }
      return val;
    }

    /// <summary>
    /// Converts the value for each element and sets it there; a failed conversion or setter makes
    /// the result false but the remaining elements are still set, and an empty sequence returns
    /// true.
    /// </summary>
    public bool Set(Pair<T,R> p)
    {
      IFunction<Pair<T1,R1>,bool> foldFunc = m_FoldedProperty.SetterFunction;
      if(foldFunc==null)
      {
        return false;
      }

      T t=p.First;
      IEnumerable<T1> v=m_ValueExtractorFunctor.Invoke(t);
      if(v==null)
      {
        return false;
      }

      IFunction<T1,IType> typeFunc=m_FoldedProperty.ValueTypeFunction;
 
      R1 unpackedp2;
      bool b=true;
      foreach(T1 t1 in v)
      {
        IType type=typeFunc!=null ? typeFunc.Apply(t1) : null;
        if(type!=null)
        {
          object arbValue=p.Second;
          
          // FromArbitraryValue converts arbValue in place into the element's value type.
          if(!type.FromArbitraryValue(ref arbValue))
          {
            b=false;
            continue;
          }
          unpackedp2=(R1)arbValue;
        }
        else
        {
          // Without a type the value is cast directly, which throws InvalidCastException if R is
          // not convertible to R1.
          unpackedp2=(R1)(object)p.Second;
        }
        b &= foldFunc.Apply(new Pair<T1,R1>(t1, unpackedp2));
      }
      return b;
    }

    /// <summary>
    /// Mirrors Apply using the type accumulators, but returns null wherever Apply would return
    /// ExceptionValue.
    /// </summary>
    public IType ValueType(T t)
    {
      if(m_FoldedProperty.ValueTypeFunction==null)
      {
        return null;
      }

      IEnumerable<T1> v=m_ValueExtractorFunctor.Invoke(t);
      if(v==null)
      {
        return null;
      }

      Functor<T1,IType> typeFunctor=new Functor<T1,IType>(delegate(T1 t1) {return null;});
      IFunction<T1,IType> foldTypeFunc = m_FoldedProperty.ValueTypeFunction;
      if(foldTypeFunc!=null)
      {
        typeFunctor = new Functor<T1, IType>(foldTypeFunc.Apply);
      }
      
      IFunction<T1,R1> foldFunc = m_FoldedProperty.GetterFunction;
      if(foldFunc==null)
      {
        return null;
      }
      bool first=true;
      object accumulated=null;
      foreach(T1 t1 in v)
      {
        R1 r1 = foldFunc.Apply(t1);
        IType type = typeFunctor.Invoke(t1);
        if(first)
        {
          first = false;
          accumulated = CreateTypeAccumulator(type, r1);
          continue;
        }

        if(!AddToTypeAccumulator(ref accumulated, type, r1))
        {
          return ExtractFromTypeAccumulator(accumulated);
        }
      }
      if(first)
      {
        return null;
      }
      return ExtractFromTypeAccumulator(accumulated);
    }

    /// <summary>
    /// Resets the folded property first when it is a PropertyBase, then this property's own event
    /// knowledge.
    /// </summary>
    public override void ResetEventKnowledge()
    {
      PropertyBase<T1,R1> foldedProp = m_FoldedProperty as PropertyBase<T1,R1>;
      if(foldedProp!=null)
      {
        foldedProp.ResetEventKnowledge();
      }
      base.ResetEventKnowledge();
    }

  }

}
