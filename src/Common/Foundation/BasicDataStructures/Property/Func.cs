using System;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Functor;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

#pragma warning disable 0419, 1587 

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
   /// <summary>
   /// property that returns/sets R : outer function and property; 
   /// M -> R === P : M -> R
   /// (i.e. M -> R is a function T -> M, followed by a property M -> R)
   /// the type of the domain of the inner function/property (T)
   /// the type of the co-domain of the inner function and the domain of the outer property/function (M) 
   /// the type of the co-domain of the outer property (R)
   /// </summary>
   [ComVisible(false)]
   public class ConcatFunctionProperty<T, M, R> : PropertyBase<T, R>
   {
      /// the local property (M -> R)
      IProperty<M, R> m_Property;

      /// inner function (T -> M)
      IFunction<T, M> m_Function;


      public ConcatFunctionProperty(IProperty<M, R> prop, IFunction<T, M> func)
      {
         // The function is stored before the property. Both are reference-counted, and Dispose
         // releases them by swapping in null.
         ReplaceAndReferenceCount(ref m_Function, func);
         ReplaceAndReferenceCount(ref m_Property, prop);

         // Subscription to the component property is deferred to ChangedWrapper. The handler is
         // attached only when ConnectFunctor runs and detached by UnConnectFunctor. Both assume
         // m_Property is non-null at that time.
         ChangedWrapper.ConnectFunctor = (VoidFunctor<object>)delegate(object sender) { this.m_Property.Changed += new VoidFunctor<object, PropertyChangedEventArgs<M, R>>(RaiseEvent); };
         ChangedWrapper.UnConnectFunctor = (VoidFunctor<object>)delegate(object sender) { this.m_Property.Changed -= new VoidFunctor<object, PropertyChangedEventArgs<M, R>>(RaiseEvent); };

         IndividualAdditionalInformationFunction = new SimpleFunction<Pair<T, string>, object>(this.GetStandardIndividualAdditionalInformation);
         IndividualAdditionalInformationSetterFunction = new SimpleFunction<Pair<Pair<T, string>, object>, bool>(this.SetStandardIndividualAdditionalInformation);

      }
      /// <summary>
      /// Any change of the component property is re-raised as a change of this whole property. The
      /// sender and the M-keyed arguments are dropped, since they are not expressed over T.
      /// </summary>
      void RaiseEvent(object sender, PropertyChangedEventArgs<M, R> eA)
      {
         RaiseEvent(null);
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.BeginTransaction"/>
      /// </summary>
      /// <param name="undoRequested">see <see cref="IProperty&lt;T, R&gt;.BeginTransaction"/></param>
      public override void BeginTransaction(bool undoRequested)
      {
         if (m_Property == null)
         {
            return;
         }
         m_Property.BeginTransaction(undoRequested);
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.EndTransaction"/>
      /// </summary>
      /// <returns>see <see cref="IProperty&lt;T, R&gt;.EndTransaction"/></returns>
      public override IUndo EndTransaction()
      {
         if (m_Property == null) return null;
         return m_Property.EndTransaction();
      }

      /// the name of the additional information of this property holding 
      /// its component functor and property composition
      /// as FTuple.Get(IProperty&lt;M,R&gt;, IFunction&lt;T,M&gt;)
      public static readonly string AdditionalInformationConcatenationName = "ConcatenatedElements";

      /// returns the function and the property concatenated together 
      /// (if the caller asks for AdditionalInformationConcatenationName, 
      /// he will get the components, otherwise, the component property is asked)
      public override object AdditionalInformation(string name)
      {
         // The reserved name is answered locally with the (property, function) pair, even when
         // either is null. Every other name is forwarded to the component property.
         if (name == AdditionalInformationConcatenationName)
         {
            return FTuple.Get(m_Property, m_Function);
         }
         else
         {
            if (m_Property == null) return null;
            return m_Property.AdditionalInformation(name);
         }
      }

      /// set the additional information:
      /// this does not set AdditionalInformationConcatenationName, but passes all other
      /// setting calls to the component property
      /// <see cref="IProperty&lt;T, R&gt;.SetAdditionalInformation"/>
      public override bool SetAdditionalInformation(string name, object v)
      {
         // The reserved concatenation entry is read-only. Trying to set it always returns false.
         if (name == AdditionalInformationConcatenationName) return false;
         if (m_Property == null) return false;
         return m_Property.SetAdditionalInformation(name, v);
      }

      /// <summary>
      ///  simple function returning the value of the AI if it is not the"AdditionalInformationConcatenationName",
      ///  and the concatenation function if it is.
      ///  <see cref="IStandardProperty&lt;T, R&gt;.IndividualAdditionalInformationFunction"/>
      /// </summary>
      public override IFunction<Pair<T, string>, object> IndividualAdditionalInformationFunction { get; set; }

      /// <summary>
      /// Individual information for element t is looked up at m_Function(t) in the component
      /// property. For example, (t, "unit") becomes a lookup of (M value, "unit").
      /// </summary>
      object GetStandardIndividualAdditionalInformation(Pair<T, string> p)
      {
         var mF = m_Function;
         var m = m_Property;
         if (mF == null || m == null) return null;
         var miaF = m.IndividualAdditionalInformationFunction;
         if (miaF == null) return null;

         var fiaP = mF.Apply(p.First);
         var piaP = miaF.Apply(FTuple.Get(fiaP, p.Second));

         return piaP;
      }


      /// <summary>
      ///  see <see cref="IStandardProperty&lt;T, R&gt;.IndividualAdditionalInformationSetterFunction"/>
      /// </summary>
      public override IFunction<Pair<Pair<T, string>, object>, bool> IndividualAdditionalInformationSetterFunction { get; set; }

      bool SetStandardIndividualAdditionalInformation(Pair<Pair<T, string>, object> p)
      {
         var mF = m_Function;
         var m = m_Property;
         if (mF == null || m == null) return false;

         var miaF = m.IndividualAdditionalInformationSetterFunction;
         if (miaF == null) return false;

         // Only the T part of the key is mapped through the function. The name and the value pass
         // through unchanged.
         var fiaP = mF.Apply(p.First.First);
         var piaP = miaF.Apply(FTuple.Get(FTuple.Get(fiaP, p.First.Second), p.Second)); 

         return piaP;
      }

      /// <summary>
      /// returns an IFunction for the dynamic type for each element in the domain
      /// </summary>
      /// <returns>an IFunction for the dynamic type for each element in the domain</returns>
      public override IFunction<T, IType> ValueTypeFunction
      {
         get
         {
            if (m_Property == null) return null;
            var vtf = m_Property.ValueTypeFunction;
            if (vtf == null) return null;
            return new ConcatFunctions<T, M, IType>(vtf, m_Function);
         }
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.GetterFunction"/>
      /// </summary>
      public override IFunction<T, R> GetterFunction
      {
         get
         {
            if (m_Property == null) return null;
            var gf = m_Property.GetterFunction;
            if (gf == null) return null;
            return new ConcatFunctions<T, M, R>(gf, m_Function);
         }
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.SetterFunction"/>
      /// </summary>
      public override IFunction<Pair<T, R>, bool> SetterFunction
      {
         get
         {
            if (m_Property == null) return null;
            var sf = m_Property.SetterFunction;
            if (sf == null) return null;

            // Turns a (t, r) pair into (m_Function(t), r) so the component's setter receives an M
            // key. This uses m_Function without a null check, unlike SettableFunction.
            IFunction<Pair<T, R>, Pair<M, R>> f2 = new SimpleFunction<Pair<T, R>, Pair<M, R>>(
               new PairComponentFunctor<T, M, R, R>(this.m_Function.Apply, Identity<R>.Apply).Apply);
            return new ConcatFunctions<Pair<T, R>, Pair<M, R>, bool>(sf, f2);
         }
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.SettableFunction"/>
      /// </summary>
      public override IFunction<T, Bool3> SettableFunction
      {
         get
         {
            // Without both components nothing can be set. This returns a function that always
            // gives False rather than null, whereas a component with no settable function yields
            // null.
            if (m_Property == null || m_Function == null) return new SimpleFunction<T, Bool3>(delegate(T t) { return Bool3.False; });
            var sF1 = m_Property.SettableFunction;
            if (sF1 == null) return null;
            // The closure reads m_Function when it is applied, not when this getter runs. A later
            // Dispose therefore affects functions handed out earlier.
            return new SimpleFunction<T, Bool3>(delegate(T t) { return sF1.Apply(m_Function.Apply(t)); });

         }
         set
         {
            throw new Exception("Setting SettableFunction not supported");
         }
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.StringGetterFunction"/>
      /// </summary>
      public override IFunction<T, string> StringGetterFunction
      {
         get
         {
            // This checks GetterFunction, not StringGetterFunction, before wrapping the string
            // getter.
            if (m_Property == null || m_Property.GetterFunction == null) return null;
            return new ConcatFunctions<T, M, string>(m_Property.StringGetterFunction, this.m_Function);
         }
      }

      /// <summary>
      /// see <see cref="IProperty&lt;T, R&gt;.StringSetterFunction"/>
      /// </summary>
      public override IFunction<Pair<T, string>, bool> StringSetterFunction
      {
         get
         {
            if (m_Property == null || m_Property.StringSetterFunction == null) return null;
            var f2 = new SimpleFunction<Pair<T, string>, Pair<M, string>>(
               new PairComponentFunctor<T, M, string, string>(this.m_Function.Apply, Identity<string>.Apply).Apply);
            return new ConcatFunctions<Pair<T, string>, Pair<M, string>, bool>(m_Property.StringSetterFunction, f2);
         }
      }

      /// <summary>
      /// destroy the function and the property
      /// see <see cref="DisposableBase.Dispose"/>
      /// </summary>
      public override void Dispose()
      {
         // Base disposal runs first, then both components are released. After this, most getters
         // return null and SettableFunction returns always-False.
         base.Dispose();

         ReplaceAndReferenceCount(ref m_Function, null);
         ReplaceAndReferenceCount(ref m_Property, null);

         IndividualAdditionalInformationFunction = null;
         IndividualAdditionalInformationSetterFunction = null;
      }

      public override string ToString()
      {
         var sb = new StringBuilder();
         sb.Append("ConcatFunctionProperty<");
         sb.Append(typeof(T).Name);
         sb.Append(", ");
         sb.Append(typeof(M).Name);
         sb.Append(", ");
         sb.Append(typeof(R).Name);
         sb.Append(">(");
         sb.Append(m_Property);
         sb.Append(", ");
         sb.Append(m_Function);
         sb.Append(")");
         return sb.ToString();
      }
   }



   /// <summary>
   /// this styles the composition of two properties: a property 
   /// T -> M, and a property M -> R: by using a SimpleProperty as an 
   /// intermediate, both the function and the getterfunction 
   /// are known (and tyes T, M, R must be known) 
   /// </summary>
   /// <typeparam name="T">property inner domain/function outer domain type</typeparam>
   /// <typeparam name="M">property inner co-domain/property outer domain type</typeparam>
   /// <typeparam name="R">property outer co-domain type</typeparam>
   [ComVisible(false)]
   public partial class ConcatProperties<T, M, R> : SimpleProperty<T, R>
   {
      private IProperty<T, M> m_InnerProperty;
      private IFunction<T, M> m_InnerFunction;
      private IProperty<M, R> m_OuterProperty;
      private IFunction<M, R> m_OuterFunction;
      /// <summary>
      /// Optional backward map from R to M. When it is set, both setting and settability go through
      /// the inner property, and the outer property is never asked.
      /// </summary>
      private IFunction<R, M> m_OuterSetFunction;

      VoidFunctor<object, PropertyChangedEventArgs<T, M>> innerEventHandler;
      /// <summary>
      /// Creates the inner handler lazily and caches it, so subscribe and unsubscribe use one
      /// delegate instance. With reset set to true it returns the current handler, which may be
      /// null, and clears the cache without creating a new one.
      /// </summary>
      VoidFunctor<object, PropertyChangedEventArgs<T, M>> GetInnerEventHandler(bool reset = false)
      {
         var eH = innerEventHandler;
         if (eH == null && !reset)
         {
            // The handler is built through EventHandlerHelper with this property passed in as an
            // argument. The lambda gets the target as p rather than reaching it through the
            // delegate's own closure.
            eH = EventHandlerHelper.
               Create<object, PropertyChangedEventArgs<T, M>,
               SimpleProperty<T, R>>((o, args, p) => InnerPropertyEventHandler(o, args, p), this);
            innerEventHandler = eH;
         }

         if (reset) innerEventHandler = null;

         return eH;
      }

      VoidFunctor<object, PropertyChangedEventArgs<M, R>> outerEventHandler;
      /// <summary>
      /// Same caching and reset rules as GetInnerEventHandler, but for change events of the outer
      /// property.
      /// </summary>
      VoidFunctor<object, PropertyChangedEventArgs<M, R>> GetOuterEventHandler(bool reset = false)
      {
         var eH = outerEventHandler;
         if (eH == null && !reset)
         {
            eH = EventHandlerHelper.Create<object, PropertyChangedEventArgs<M, R>, SimpleProperty<T, R>>(
               (o, args, p) => OuterPropertyEventHandler(o, args, p), this);
            outerEventHandler = eH;
         }

         if (reset) outerEventHandler = null;

         return eH;
      }


      /// <summary>
      ///  sets the inner function of this property: this property does not distinguish functions and properties,
      ///  i.e. according to the design pattern "transparency of function/property" will treat functions and properties
      ///  the same way
      /// </summary>
      /// <param name="fct"></param>
      public void SetInnerFunction(IFunction<T, M> fct)
      {
         // Wraps the plain function in a SimpleProperty so functions and properties take the same
         // path. The wrapper has only a getter, so it is not settable.
         SimpleProperty<T, M> p = new SimpleProperty<T, M>();
         p.GetterFunction = fct;
         SetInnerProperty(p);
      }
      /// <summary>
      ///  sets the inner function of this property: this property does not distinguish functions and properties,
      ///  i.e. according to the design pattern "transparency of function/property" will treat functions and properties
      ///  the same way
      /// </summary>
      /// <param name="f">the function to set</param>
      public void SetInnerFunction(Functor<T, M> f)
      {
         SetInnerFunction(new SimpleFunction<T, M>(f));
      }


      /// <summary>
      ///  sets the outer function of this property: this property does not distinguish functions and properties,
      ///  i.e. according to the design pattern "transparency of function/property" will treat functions and properties
      ///  the same way
      /// </summary>
      /// <param name="fct"></param>
      public void SetOuterFunction(IFunction<M, R> fct)
      {
         // The wrapping property has no setter. Unless SetOuterSetFunction is used, setting
         // through this composition then returns false.
         var p = new SimpleProperty<M, R>();
         p.GetterFunction = fct;
         SetOuterProperty(p);
      }

      /// <summary>
      ///  sets the outer function of this property: this property does not distinguish functions and properties,
      ///  i.e. according to the design pattern "transparency of function/property" will treat functions and properties
      ///  the same way
      /// </summary>
      /// <param name="f">the function to set</param>
      public void SetOuterFunction(Functor<M, R> f)
      {
         SetOuterFunction(new SimpleFunction<M, R>(f));
      }

      /// <summary>
      /// sets a function "backwards" from R to M; default: identity, which is not always correct,
      /// e.g. when concatenating a classification function (a -> cl) with a 
      /// cl2-restricted property (cl -> number): if f is a function a -> cl, 
      /// then setting the concatenated property P(f) to a cl value means that 
      /// (P(f))[a] restricted to cl2 equals the new value
      /// </summary>
      /// <param name="fct">the function to set</param>
      public void SetOuterSetFunction(IFunction<R, M> fct)
      {
         ReplaceAndReferenceCount(ref m_OuterSetFunction, fct);
      }
      /// <summary>
      /// sets a function "backwards" from R to M; default: identity, which is not always correct,
      /// e.g. when concatenating a classification function (a -> cl) with a 
      /// cl2-restricted property (cl -> number): if f is a function a -> cl, 
      /// then setting the concatenated property P(f) to a cl value means that 
      /// (P(f))[a] restricted to cl2 equals the new value
      /// </summary>
      /// <param name="f">the function to set</param>
      public void SetOuterSetFunction(Functor<R, M> f)
      {
         SetOuterSetFunction(new SimpleFunction<R, M>(f));
      }

      /// <summary>
      /// <see cref="SimpleProperty{T, R}"/>
      /// </summary>
      public ConcatProperties()
      {
         // All behaviour comes from the private methods below. They read the component fields at
         // call time, so replacing a component takes effect without reinstalling these functions.
         SetGetterFunction(Apply);
         SetSettableFunction(IsSettable);
         SetSetterFunction(DoSet);
         SetValueTypeFunction(GetType);
         SetIndividualAdditionalInformationFunction(GetStandardIndividualAdditionalInformation);
         SetIndividualAdditionalInformationSetterFunction(SetStandardIndividualAdditionalInformation);

         ChangedWrapper.ConnectFunctor = (VoidFunctor<object>)delegate(object o)
         {
            // Calling the getters here creates and caches the handler delegates before anything
            // subscribes. The += on the next lines reads the cached fields, so it relies on this
            // step having run first.
            var innerFunctor = (VoidFunctor<object, PropertyChangedEventArgs<T, M>>)GetInnerEventHandler();
            var outerFunctor = (VoidFunctor<object, PropertyChangedEventArgs<M, R>>)GetOuterEventHandler();
            if (m_InnerProperty != null) m_InnerProperty.Changed += innerEventHandler;
            if (m_OuterProperty != null) m_OuterProperty.Changed += outerEventHandler;
         };
         ChangedWrapper.UnConnectFunctor = (VoidFunctor<object>)delegate(object o)
         {
            // Unsubscribing needs the same cached delegate instances that were subscribed. A fresh
            // handler would not match, and the -= would remove nothing.
            var innerFunctor = (VoidFunctor<object, PropertyChangedEventArgs<T, M>>)GetInnerEventHandler();
            var outerFunctor = (VoidFunctor<object, PropertyChangedEventArgs<M, R>>)GetOuterEventHandler();
            if (m_InnerProperty != null) m_InnerProperty.Changed -= innerFunctor;
            if (m_OuterProperty != null) m_OuterProperty.Changed -= outerFunctor;
         };
      }


      static void InnerPropertyEventHandler(object sender, PropertyChangedEventArgs<T, M> e, SimpleProperty<T, R> prop)
      {
         // The forwarded event always carries an empty additional-information dictionary. From an
         // inner change it copies only the Changed and MetaDataChanged flags.
         var eA = new SimplePropertyChangedEventArgs<T, R>();
         eA.SetAdditionalInformationChanged(new ExtendedDictionary<string, bool>());
         if (e != null)
         {
            eA.SetChanged(e.Changed);
            eA.SetMetaDataChanged(e.MetaDataChanged);
         }
         prop.RaiseEvent(eA);
      }

      static void OuterPropertyEventHandler(object sender, PropertyChangedEventArgs<M, R> e, SimpleProperty<T, R> prop)
      {
         // An outer change carries no T-keyed detail. It is reported as a general change with no
         // flags copied.
         var eA = new SimplePropertyChangedEventArgs<T, R>();
         eA.SetAdditionalInformationChanged(new ExtendedDictionary<string, bool>());
         prop.RaiseEvent(eA);
      }


      /// <summary>
      /// Individual information for t is taken from the outer property at m_InnerFunction(t).
      /// </summary>
      object GetStandardIndividualAdditionalInformation(Pair<T, string> p)
      {
         var mF = m_InnerFunction;
         var m = m_OuterProperty;
         if (mF == null || m == null) return null;
         var miaF = m.IndividualAdditionalInformationFunction;
         if (miaF == null) return null;

         var fiaP = mF.Apply(p.First);
         var piaP = miaF.Apply(FTuple.Get(fiaP, p.Second));

         return piaP;

      }

      bool SetStandardIndividualAdditionalInformation(Pair<Pair<T, string>, object> p)
      {
         var mF = m_InnerFunction;
         var m = m_OuterProperty;
         if (mF == null || m == null) return false;

         var miaF = m.IndividualAdditionalInformationSetterFunction;
         if (miaF == null) return false;

         var fiaP = mF.Apply(p.First.First);
         var piaP = miaF.Apply(FTuple.Get(FTuple.Get(fiaP, p.First.Second), p.Second));

         return piaP;
      }


      private R Apply(T t)
      {
         var fa = m_InnerFunction;
         var fg = m_OuterFunction;
         // A missing component yields default(R), for example 0 for int or null for a reference
         // type, instead of throwing.
         if (fa == null || fg == null) return default(R);
         return fg.Apply(fa.Apply(t));
      }

      /// <summary>
      /// Settability comes from the property's SettableFunction when it has one. Without it, the
      /// answer is False if there is no setter, and Unknown otherwise.
      /// </summary>
      private Bool3 PropertyIsSettable<X,Y>(IProperty<X,Y> prop, X v)
      {
         var propSfct = prop.SettableFunction;
         if (propSfct != null)
         {
            return propSfct.Apply(v);
         }
         else
         {
            if (prop.SetterFunction == null)
            {
               return Bool3.False;
            }
            else
            {
               return Bool3.Unknown;
            }
         }

      }

      private Bool3 IsSettable(T t)
      {
         var propI = m_InnerProperty;
         if (propI == null) return Bool3.False;

         var outSetF = m_OuterSetFunction;
         // With a backward function, a write changes the inner property at t. That is why only the
         // inner property's settability counts here.
         if (outSetF != null)
         {
            return PropertyIsSettable(propI, t);
         }

         var fI = m_InnerFunction;
         if (fI == null) return Bool3.False;

         var propIi = fI.Apply(t);
         var propIr = m_OuterProperty;
         if (propIr == null) return Bool3.False;

         // Without a backward function, settability is asked of the outer property at the mapped
         // key. A missing outer property means nothing can be set.
         return PropertyIsSettable(propIr, propIi);

      }

      private bool DoSet(Pair<T, R> p)
      {
         var propI = m_InnerProperty;           // type T -> M
         if (propI == null) return false;
         var outSetF = m_OuterSetFunction;
         // if the outer set function is defined, it is not necessary to have an m_OuterProperty
         if (outSetF != null)
         {
            var propIsetF = propI.SetterFunction;
            if (propIsetF == null) return false;
            // The new R value is mapped back to M, and the inner property is set at t. For
            // example, setting (t, r) stores (t, outSetF(r)) in the inner property.
            var val = outSetF.Apply(p.Second);
            return propIsetF.Apply(new Pair<T, M>(p.First, val));
         }


         var innerF = m_InnerFunction;          // type  T -> M
         var outerP = m_OuterProperty;          // type M -> R 
         if (innerF == null || outerP == null) return false;
         var outerSetF = outerP.SetterFunction;       // type M x R -> bool

         if (outerSetF == null) return false;

         // Without a backward function, the outer property is set at key m_InnerFunction(t). The
         // inner property is left unchanged.
         return outerSetF.Apply(new Pair<M, R>(m_InnerFunction.Apply(p.First), p.Second));
      }

      private IType GetType(T t)
      {
         var fa = m_InnerFunction;               // type T -> M
         var fg = m_OuterProperty;               // type M -> R
         if (fa == null || fg == null) return null;
         var ftg = fg.ValueTypeFunction;         // type M -> IType
         if (ftg == null) return null;
         // The dynamic value type is the outer property's type at the mapped key
         // m_InnerFunction(t).
         return ftg.Apply(fa.Apply(t));
      }
   }
}

#pragma warning restore 0419, 1587 
