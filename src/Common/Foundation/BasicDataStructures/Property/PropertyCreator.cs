/*
 * Builds IProperty objects out of reflection PropertyInfo, delegates, forests, sets and other
 * properties. Each factory creates a SimpleProperty, ConcatProperties or DispatchProperty, then
 * fills its getter, setter, settable and value-type functions with closures over the arguments.
 * Change notification goes through ChangedWrapper connect and unconnect functors, which attach and
 * detach handlers on the source events. Those handlers mostly raise the new property's event with
 * null arguments rather than forwarding details. The GetPropertiesProperty overloads chain into
 * GetPropertiesProperty2, which builds one Concat property per forest child and is the main place
 * where state (caches and a connected flag) is shared between closures.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Property;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
  /// <summary>
  /// Holds only static factory methods and no fields. Any state lives in the closures captured by
  /// each created property, so two calls never share state.
  /// </summary>
  [ComVisible(false)]
  public class PropertyCreator
  {
    /// <summary>
    /// Determines type for each element of a collection
    /// </summary>
    /// <typeparam name="T">the domain collection</typeparam>
    /// <returns>the delegated property</returns>
    public static IProperty<T, object> DotNetType<T>()
    {
      SimpleProperty<T, object> prop = SimpleProperty<T, object>.CreateWithDictionary();
      prop.SetAdditionalInformation("Caption", ".NET Type");

      // A null reference element makes t.GetType() throw NullReferenceException. Only a getter is
      // installed, so the result has no setter, settable or value-type function of its own.
      Functor<T, object> hf = delegate (T t)
        {
          return t.GetType();
        };
      prop.GetterFunction = new SimpleFunction<T, object>(hf);

      return prop;
    }

    /// <summary>
    /// f maps an element to the owner object and the PropertyInfo to use on it. When f yields null,
    /// the getter returns default(R), the setter returns false, settable reports False and the
    /// value type is null. pTF chooses the IType for a PropertyInfo.
    /// </summary>
    public static IProperty<T, R> DotNetProperty<T, R>(Functor<T, Pair<object, PropertyInfo>> f,
                                                              Functor<PropertyInfo, IType> pTF)
    {
      // Without f, each element must itself be a Pair<object, PropertyInfo>. Any other element
      // becomes null through the as cast and is treated as having no property.
      if (f == null) {
        f = delegate (T t)
        {
          return t as Pair<object, PropertyInfo>;
        };
      }

      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      prop.SetAdditionalInformation("Caption", ".NET Property");

      // expObjMgr is set to treat only INotifyPropertyChanged objects as relevant, and to attach
      // or detach pCEH on them. Owners read by the getter can thereby raise this property's event.
      ExposedObjectsManager<object> expObjMgr = new ExposedObjectsManager<object>();
      expObjMgr.IsRelevantFunctor = delegate(object obj)
      {
        return obj is INotifyPropertyChanged;
      };

      // Reacts to any PropertyChanged, whatever the property name. It first detaches from every
      // exposed object and then raises the event with null args. Objects are attached again only
      // when the getter next reads them.
      PropertyChangedEventHandler pCEH = delegate(object obj, PropertyChangedEventArgs eA)
                                         {
                                           expObjMgr.UnExposeAll();
                                           prop.RaiseEvent(null);
                                         };
      expObjMgr.ExposeFunctor = delegate(object obj)
                                {
                                  ((INotifyPropertyChanged)obj).PropertyChanged += pCEH;
                                };
      expObjMgr.UnExposeFunctor = delegate(object obj)
                                  {
                                    ((INotifyPropertyChanged)obj).PropertyChanged -= pCEH;
                                  };
      prop.SetGetterFunction(delegate(T t)
                             {
                               Pair<object, PropertyInfo> op = f(t);
                               if (op == null) {
                                 return default(R);
                               }
                               // The owner is exposed before its value is read, so a change made
                               // after this read still reaches pCEH.
                               expObjMgr.Expose(op.First);
                               // The value is cast straight to R. A value of an unrelated type
                               // throws InvalidCastException, and a null value with a value-type R
                               // throws NullReferenceException on unboxing.
                               return (R)op.Second.GetValue(op.First, null);
                             });

      // The default asks ITypeServicePoint for the IType of the property's declared type.
      if (pTF == null) {
        pTF = delegate(PropertyInfo pI)
              {
                return ITypeServicePoint.TypeForType(pI.PropertyType);
              };
      }

      // tF is shared by the setter and by SetValueTypeFunction, so both use the same IType for an
      // element.
      Functor<T, IType> tF = delegate (T t)
                             {
                               Pair<object, PropertyInfo> op = f(t);
                               if (op == null) {
                                 return null;
                               }
                               return pTF(op.Second);
                             };
      prop.SetSetterFunction(delegate (Pair<T, R> sfP)
                             {
                               Pair<object, PropertyInfo> op = f(sfP.First);
                               if (op == null) {
                                 return false;
                               }
                               // The new value is passed by ref to FromArbitraryValue, so the
                               // IType can replace it with a converted value before reflection
                               // assigns it. With no IType, the raw value is assigned.
                               object o = sfP.Second;
                               IType type = tF(sfP.First);
                               if (type != null) {
                                 type.FromArbitraryValue(ref o);
                               }
                               op.Second.SetValue(op.First, o, null);
                               return true;
                             });

      // Reports True only when f yields a pair, the property has a set accessor, and no
      // ReadOnlyAttribute on it says read-only. For example, a writable property tagged
      // [ReadOnly(true)] reports False. This function never returns Unknown.
      prop.SetSettableFunction(delegate(T t)
                               {
                                 Pair<object, PropertyInfo> op = f(t);
                                 if (op == null) {
                                   return Bool3.False;
                                 }

                                 PropertyInfo pI = op.Second;
                                 if (!pI.CanWrite) {
                                   return Bool3.False;
                                 }

                                 // The true argument includes ReadOnlyAttribute instances
                                 // inherited from base declarations.
                                 object[] atts = pI.GetCustomAttributes(typeof(ReadOnlyAttribute), true);
                                 if (atts != null) {
                                   foreach (ReadOnlyAttribute att in atts) {
                                     if (att != null) {
                                       if (att.IsReadOnly) {
                                         return Bool3.False;
                                       }
                                     }
                                   }
                                 }

                                 return Bool3.True;
                               });

      prop.SetValueTypeFunction(tF);

      return prop;
    }

    /// <summary>
    /// A variant of DotNetProperty with one fixed PropertyInfo, read and written directly on the
    /// element. It installs no settable function. The value type comes from typeFunctor, or by
    /// default from the IType of the property's declared type, whatever the element is.
    /// </summary>
    public static IProperty<T, R> DotNetProperty1<T, R>(PropertyInfo pI,
                                                              Functor<T, IType> typeFunctor)
    {
      // The check happens when the property is created, not when it is first read.
      if (pI == null) {
        throw new Exception("PropertyInfo not specified");
      }

      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      prop.SetAdditionalInformation("Caption", ".NET Property1");

      ExposedObjectsManager<object> expObjMgr = new ExposedObjectsManager<object>();
      expObjMgr.IsRelevantFunctor = delegate(object obj)
      {
        return obj is INotifyPropertyChanged;
      };

      PropertyChangedEventHandler pCEH = delegate(object obj, PropertyChangedEventArgs eA)
                                         {
                                           expObjMgr.UnExposeAll();
                                           prop.RaiseEvent(null);
                                         };
      expObjMgr.ExposeFunctor = delegate(object obj)
                                {
                                  ((INotifyPropertyChanged)obj).PropertyChanged += pCEH;
                                };
      expObjMgr.UnExposeFunctor = delegate(object obj)
                                  {
                                    ((INotifyPropertyChanged)obj).PropertyChanged -= pCEH;
                                  };
      prop.SetGetterFunction(delegate(T t)
                             {
                               // The element itself is the owner that gets exposed, so its
                               // PropertyChanged raises this property's event.
                               expObjMgr.Expose(t);
                               return (R)pI.GetValue((object)t, null);
                             });

      if (typeFunctor == null) {
        typeFunctor = delegate (T t)
                      {
                        return ITypeServicePoint.TypeForType(pI.PropertyType);
                      };
      }

      // Returns true once SetValue completes. Exceptions from conversion or reflection reach the
      // caller.
      prop.SetSetterFunction(delegate (Pair<T, R> sfP)
                             {
                               object o = sfP.Second;
                               IType type = typeFunctor(sfP.First);
                               if (type != null) {
                                 type.FromArbitraryValue(ref o);
                               }
                               pI.SetValue((object)sfP.First, o, null);
                               return true;
                             });

      prop.SetValueTypeFunction(typeFunctor);

      return prop;
    }

    /// <summary>
    /// With a null functor no getter is installed at all.
    /// </summary>
    public static IProperty<T, R> GenericProperty<T, R>(Functor<T, R> f)
    {
      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      if (f != null) {
        prop.GetterFunction = new SimpleFunction<T, R>(f);
      }
      return prop;
    }

    /// <summary>
    /// f is assigned as given, null included.
    /// </summary>
    public static IProperty<T, R> GenericProperty<T, R>(IFunction<T, R> f)
    {
      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      prop.GetterFunction = f;
      return prop;
    }

    /// <summary>
    /// The default conversion reads R as a non-generic IEnumerable and wraps it as
    /// IEnumerable&lt;T&gt;. An R that is not an IEnumerable is handed over as null.
    /// </summary>
    public static IProperty<T, R> ForestProperty1<T, R>(IForest<T> forest,
      Functor<T, IEnumerable<T>, bool> setterFunctor, Functor<T, IType> valueTypeFunctor)
    {
      return ForestProperty1<T, R>(forest, setterFunctor, valueTypeFunctor,
          delegate(R r) { return Enumerable.WrapTypelessEnumerable<T>.Create(r as IEnumerable); });
    }


    public static IProperty<T, R> ForestProperty1<T, R>(IForest<T> forest,
      Functor<T, IEnumerable<T>, bool> setterFunctor, Functor<T, IType> valueTypeFunctor,
            Functor<R, IEnumerable<T>> toEnumerableFunctor)
    {
      // The read side casts the children sequence to R through object. R must therefore be a type
      // that the sequence can be cast to, such as IEnumerable<T>; otherwise the getter throws
      // InvalidCastException.
      return ForestProperty1<T, R>(forest,
                (IEnumerable<T> eN) => (R)(object)eN,
                                setterFunctor, valueTypeFunctor, toEnumerableFunctor);
    }

    /// <summary>
    /// An element's value is its forest children converted by fromEnumerableFunctor. A setter is
    /// installed only when setterFunctor is given. It returns false when toEnumerableFunctor yields
    /// null; otherwise setterFunctor decides, given the element and the new children.
    /// </summary>
    public static IProperty<T, R> ForestProperty1<T, R>(IForest<T> forest,
      Functor<IEnumerable<T>, R> fromEnumerableFunctor,
                Functor<T, IEnumerable<T>, bool> setterFunctor, Functor<T, IType> valueTypeFunctor, Functor<R, IEnumerable<T>> toEnumerableFunctor)
    {
      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      prop.SetGetterFunction(delegate(T t)
      {
        return fromEnumerableFunctor(forest.Children(t));
      });
      if (setterFunctor != null) {
        prop.SetSetterFunction(delegate(Pair<T, R> p)
        {
          IEnumerable<T> eN = toEnumerableFunctor(p.Second);
          if (eN == null) {
            return false;
          }
          return setterFunctor(p.First, eN);
        });
      }
      if (valueTypeFunctor != null) {
        prop.SetValueTypeFunction(valueTypeFunctor);
      }

      // The handler ignores which nodes changed and raises the event with null args, so listeners
      // must re-read every element.
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eventHandler = delegate(IForest<T> sender, ForestChangedEventArgs<T> eA)
      {
        prop.RaiseEvent(null);
      };

      // The forest is subscribed only in the connect functor and released in the unconnect
      // functor.
      prop.ChangedWrapper.ConnectFunctor = delegate(Object a)
      {
        forest.Changed += eventHandler;
      };
      prop.ChangedWrapper.UnConnectFunctor = delegate(Object a)
      {
        forest.Changed -= eventHandler;
      };

      return prop;
    }

    /// <summary>
    /// Linear search for the first item in eN that eC judges equal to vOrg. It returns that item
    /// through v with true, or default(T) with false. For example, eN = [a, b, b2] with b2 equal to
    /// b yields b.
    /// </summary>
    private static bool TryFind<T>(IEnumerable<T> eN, out T v, T vOrg, IEqualityComparer<T> eC)
    {
      v = default(T);

      foreach (T t in eN) {
        if (eC.Equals(t, vOrg)) {
          v = t;
          return true;
        }
      }

      return false;
    }

        /// <summary>
        /// Adapts an adjuster without an index to the indexed form used by GetPropertiesProperty1.
        /// A null adjuster stays null and is replaced by the identity further down.
        /// </summary>
        public static IProperty<T, IEnumerable<IProperty<T, V>>> GetPropertiesProperty
          <T, U, V>(Functor<T, IDisposable> transactionFunctor, Functor<T, U> map,
                    IEqualityComparer<T> eCT, IEqualityComparer<U> eCU,
                      Functor<T, IForest<U>> forestFunctor, Functor<T, IProperty<U, V>> propertyFunctor,
                        Functor<IProperty<T, V>, T, U, IProperty<T, V>> propertyAdjuster)
        {
      Functor<int, IProperty<T, V>, T, U, IProperty<T, V>> propF = null;
      if (propertyAdjuster != null) {
        propF = delegate (int n, IProperty<T, V> adjustedProperty, T orgInstance, U intermediateInstance)
                {
                  return propertyAdjuster(adjustedProperty, orgInstance, intermediateInstance);
                };
      }

      return PropertyCreator.GetPropertiesProperty1<T, U, V>(transactionFunctor, map, eCT, eCU,
                             forestFunctor, propertyFunctor, propF);
        }

    /// <summary>
    /// Passes null for isValidFunctor and registerInvalidEventHandler, so properties built here
    /// never turn caching on.
    /// </summary>
    public static IProperty<T, IEnumerable<IProperty<T, V>>> GetPropertiesProperty1
          <T, U, V>(Functor<T, IDisposable> transactionFunctor, Functor<T, U> map,
                    IEqualityComparer<T> eCT, IEqualityComparer<U> eCU,
                      Functor<T, IForest<U>> forestFunctor, Functor<T, IProperty<U, V>> propertyFunctor,
                        Functor<int, IProperty<T, V>, T, U, IProperty<T, V>> propertyAdjuster)
    {
      return PropertyCreator.GetPropertiesProperty2<T, U, V>(transactionFunctor, map, eCT, eCU,
                                   forestFunctor, propertyFunctor, propertyAdjuster, null, null);
    }

        /// <summary>
        /// For an element t, returns one IProperty&lt;T, V&gt; per child u of map(t) in
        /// forestFunctor(t). Each one reads propertyFunctor(t) on the child equal to u under eCU,
        /// below the mapped node of whichever element it is queried for. Where that child is
        /// missing, it reads default(V) and cannot be set. propertyAdjuster may replace each
        /// per-child property and receives its position.
        /// </summary>
        public static IProperty<T, IEnumerable<IProperty<T, V>>> GetPropertiesProperty2
          <T, U, V>(Functor<T, IDisposable> transactionFunctor, Functor<T, U> map,
                    IEqualityComparer<T> eCT, IEqualityComparer<U> eCU,
                      Functor<T, IForest<U>> forestFunctor, Functor<T, IProperty<U, V>> propertyFunctor,
                        Functor<int, IProperty<T, V>, T, U, IProperty<T, V>> propertyAdjuster,
                          Functor<T, bool> isValidFunctor, VoidFunctor<T, VoidFunctor> registerInvalidEventHandler)
        {
      // A fresh DisposableBase serves as the using scope when no transaction functor is given.
      if (transactionFunctor == null) {
        transactionFunctor = delegate(T t) { return new DisposableBase(); };
      }

      if (propertyAdjuster == null) {
        propertyAdjuster = delegate (int n, IProperty<T, V> prop1, T t, U u)
                                        {
                                          return prop1;
                                        };
      }

      // Caching needs both a validity test and a way to learn of invalidation. Connecting turns
      // caching on only when both are given.
      bool useCache = (isValidFunctor != null && registerInvalidEventHandler != null);

      SimpleProperty<T, IEnumerable<IProperty<T, V>>> prop =
         SimpleProperty<T, IEnumerable<IProperty<T, V>>>.CreateWithDictionary();

      // isConnected is read by the forest cache's default function to decide whether a newly
      // obtained forest gets fEH.
      bool isConnected = false;

      // Declared as null first because the cache closures below capture these variables; they are
      // assigned further down, before any read can run.
      VoidFunctor<IForest<U>, ForestChangedEventArgs<U>> fEH = null;
      VoidFunctor<object, PropertyChangedEventArgs<U, V>> pEH = null;

      // Both caches are keyed by element under eCT, so elements equal under eCT share one forest
      // and one inner property.
      ExtendedDictionary<T, IForest<U>> forestCache =
                              new ExtendedDictionary<T, IForest<U>>(eCT, null, false, false);
      // A forest created while connected is subscribed at once, once only even when caching is off
      // and every read looks it up anew. Forests created while disconnected are never subscribed
      // afterwards, and cached ones are not unsubscribed on disconnect.
      forestCache.SetDefaultFunction(delegate(T t)
                                     {
                                       IForest<U> forest = forestFunctor(t);
                                       if ((forest != null) && isConnected) {
                                         forest.Changed -= fEH;
                                         forest.Changed += fEH;
                                       }
                                       return forest;
                                     });

      ExtendedDictionary<T, IProperty<U, V>> propCache =
                              new ExtendedDictionary<T, IProperty<U, V>>(eCT, null, false, false);
      propCache.SetDefaultFunction(delegate(T t)
                                     {
                                       // The result of propertyFunctor is subscribed without a
                                       // null check. propertyFunctor must therefore never return
                                       // null, even though the getter below tests for it. It is
                                       // subscribed once only, however often it is read.
                                       IProperty<U, V> p = propertyFunctor(t);
                                       p.Changed -= pEH;
                                       p.Changed += pEH;
                                       return p;
                                     });

      // Drops cached forests and properties whose key fails isValidFunctor. It is handed out only
      // when useCache is true, which guarantees isValidFunctor is not null here.
      VoidFunctor removeInvalidsFunctor = delegate()
                                      {
                                        forestCache.RemoveCacheValuesIf(t => !isValidFunctor(t));
                                        propCache.RemoveCacheValuesIf(t => !isValidFunctor(t));
                                      };

      prop.SetGetterFunction(delegate (T t)
            {
              // The transaction scope covers the cache lookups, map and the walk over the
              // children.
              using (transactionFunctor(t)) {
                if (useCache) {
                  // The handler is registered again on every read for t. Whether repeated
                  // registrations are merged depends on registerInvalidEventHandler.
                  registerInvalidEventHandler(t, removeInvalidsFunctor);
                }

                IForest<U> forest = null;
                // The caches are locked separately, and only around the lookup that may create and
                // store an entry.
                lock (forestCache) {
                  forest = forestCache[t];
                }

                if (forest == null) {
                  return null;
                }

                IProperty<U, V> prop1 = null;
                lock (propCache) {
                  prop1 = propCache[t];
                }

                if (prop1 == null) {
                  return null;
                }

                // ux is the parent node whose children define the list. For example, if map(t) has
                // children [u0, u1], the result holds two properties, and the adjuster sees
                // positions 0 and 1.
                U ux = map(t);
                List<IProperty<T, V>> eN = new List<IProperty<T, V>>();
                int k = 0;
                foreach (U u in forest.Children(ux)) {
                  // Each closure captures its own copy of the current child, used as the value to
                  // look for.
                  U ux1 = u;
                  // For whichever element t1 the new property is later asked about, this finds the
                  // child of map(t1) equal to ux1. It searches the forest found for t, not one
                  // looked up for t1.
                  FunctorO<U, T, bool> uF = delegate(out U u1, T t1)
                              {
                                return TryFind<U>(forest.Children(map(t1)), out u1, ux1, eCU);
                              };
                  // With a null default, Concat gives a property that reads default(V) and refuses
                  // settings when t1's node lacks that child.
                  IProperty<T, V> newProp = Concat(uF, prop1, null);
                  newProp = propertyAdjuster(k, newProp, t, u);
                  k++;
                  eN.Add(newProp);
                }

                // A node with no children gives an empty list, not null. Null is returned only
                // when the forest or the inner property is missing.
                return eN;
              }
            });

      // clearFunctor only raises the event, so fEH and pEH each raise the property's event twice
      // for every source change.
      VoidFunctor clearFunctor = delegate()
                                 {
                                   prop.RaiseEvent(null);
                                 };

      fEH = delegate(IForest<U> sender, ForestChangedEventArgs<U> eA)
            {
              clearFunctor();
              prop.RaiseEvent(null);
            };

      pEH = delegate(object sender, PropertyChangedEventArgs<U, V> eA)
            {
              clearFunctor();
              prop.RaiseEvent(null);
            };

      // Caching follows useCache only while connected.
      prop.ChangedWrapper.ConnectFunctor = delegate(Object a)
            {
              isConnected = true;
              forestCache.CacheCaculatedValue = useCache;
              propCache.CacheCaculatedValue = useCache;
            };

      // Disconnecting turns caching off for later lookups and tells listeners to re-read.
      prop.ChangedWrapper.UnConnectFunctor = delegate(Object a)
            {
              isConnected = false;
              forestCache.CacheCaculatedValue = false;
              propCache.CacheCaculatedValue = false;
              clearFunctor();
            };

      return prop;
        }

    /// <summary>
    /// Membership property: its value is whether t is in rS. Setting true adds t to cS and setting
    /// false removes it. A null rS leaves out the getter and change events; a null cS leaves out
    /// the setter.
    /// </summary>
    public static IProperty<T, bool> SetProperty<T>(IReadSet<T> rS, IChangeSet<T> cS)
    {
      SimpleProperty<T, bool> prop = new SimpleProperty<T, bool>();

      if (rS != null) {
        prop.SetGetterFunction(delegate(T t)
                               {
                                 return rS.IsIn(t);
                               });

        VoidFunctor<IReadSet<T>, ReadSetChangedEventArgs<T>> eH = delegate(IReadSet<T> sender, ReadSetChangedEventArgs<T> args)
                            {
                              prop.RaiseEvent(null);
                            };
        prop.ChangedWrapper.SetConnectFunctors(delegate(Object a)
                                               {
                                                 rS.Changed += eH;
                                               },
                                               delegate(Object a)
                                               {
                                                 rS.Changed -= eH;
                                               });
      }

      if (cS != null) {
        prop.SetSetterFunction(delegate (Pair<T, bool> p)
                               {
                                 // Each single add or remove is bracketed by its own
                                 // BeginTransaction(false) and EndTransaction on cS. The setter
                                 // reports true in both branches.
                                 cS.BeginTransaction(false);
                                 if (p.Second) {
                                   cS.Add(p.First);
                                 } else {
                                   cS.Remove(p.First);
                                 }
                                 cS.EndTransaction();
                                 return true;
                               });
      }

      return prop;
    }

    /// <summary>
    /// Copies baseProp's functions and additional information, then narrows settability. When
    /// settableProp reads false the result is False; when it reads true, baseProp's own answer is
    /// used. For example, true with a base of Unknown gives Unknown, and false gives False whatever
    /// the base says.
    /// </summary>
    public static IProperty<T, R> GetPropertyWithRestrictedSettability<T, R>(
                                          IProperty<T, R> baseProp, IProperty<T, bool> settableProp)
    {
      SimpleProperty<T, R> prop = new SimpleProperty<T, R>();

      prop.SetFunctionsFromProperty(baseProp);
      prop.SetAdditionalInformationFunctors(baseProp);

      // When a function is missing, the base is taken as Unknown and settableProp as true, so a
      // property with neither function reports Unknown.
      Functor<T, Bool3> basePropSettableFunctor = delegate { return Bool3.Unknown; };
      IFunction<T, Bool3> f = baseProp.SettableFunction;
      if (f != null) {
        basePropSettableFunctor = f.Apply;
      }

      Functor<T, bool> settablePropFunctor = delegate { return true; };
      IFunction<T, bool> fF = settableProp.GetterFunction;
      if (fF != null) {
        settablePropFunctor = fF.Apply;
      }

      prop.SetSettableFunction(delegate(T t)
                               {
                                 return settablePropFunctor(t) ?
                                          basePropSettableFunctor(t) : Bool3.False;
                               });

      // Base changes are forwarded with their args. Changes of settableProp carry bool args of
      // another type, so they are raised with null instead.
      VoidFunctor<object, PropertyChangedEventArgs<T, R>> eH1 =
            delegate (object sender, PropertyChangedEventArgs<T, R> eA)
            {
              prop.RaiseEvent(eA);
            };

      VoidFunctor<object, PropertyChangedEventArgs<T, bool>> eH2 =
            delegate (object sender, PropertyChangedEventArgs<T, bool> eA)
            {
              prop.RaiseEvent(null);
            };

      prop.ChangedWrapper.SetConnectFunctors(delegate(Object a)
      {
        baseProp.Changed += eH1;
        settableProp.Changed += eH2;
      },
      delegate(Object a)
      {
        baseProp.Changed -= eH1;
        settableProp.Changed -= eH2;
      });

      return prop;
    }

    /// <summary>
    /// Wraps p's functions in TransactionedFunction: the getter, settable and value type use
    /// readTransactionCreator, and the setter uses writeTransactionCreator. Settable and setter are
    /// carried over only when writeTransactionCreator is given, so without it the new property has
    /// neither.
    /// </summary>
    public static IProperty<T, R> TransactionedProperty<T, R>(IProperty<T, R> p,
                        Functor<IDisposable> readTransactionCreator, Functor<IDisposable> writeTransactionCreator)
    {
      SimpleProperty<T, R> prop = new SimpleProperty<T, R>();

      prop.AdditionalInformationFunctor = delegate(string s)
                                          {
                                            return p.AdditionalInformation(s);
                                          };

      prop.SetAdditionalInformationFunctor = delegate(string s, object v)
                                             {
                                               return p.SetAdditionalInformation(s, v);
                                             };

      IFunction<T, R> f = p.GetterFunction;
      if (f != null) {
        prop.GetterFunction = new TransactionedFunction<T, R>(f, readTransactionCreator);
      }

      if (writeTransactionCreator != null) {
        IFunction<T, Bool3> f1 = p.SettableFunction;
        if (f1 != null) {
          prop.SettableFunction = new TransactionedFunction<T, Bool3>(f1, readTransactionCreator);
        }

        IFunction<Pair<T, R>, bool> f2 = p.SetterFunction;
        if (f2 != null) {
          prop.SetterFunction = new TransactionedFunction<Pair<T, R>, bool>(f2, writeTransactionCreator);
        }
      }

      IFunction<T, IType> f3 = p.ValueTypeFunction;
      if (f3 != null) {
        prop.ValueTypeFunction = new TransactionedFunction<T, IType>(f3, readTransactionCreator);
      }

      prop.ChangedWrapper.ConnectFunctor = delegate (Object a)
      {
        // Forwards p's events with their original args. The method group becomes a new delegate in
        // each functor, and -= still removes it because delegates compare equal by target and
        // method.
        p.Changed += prop.RaiseEvent;
      };

      prop.ChangedWrapper.UnConnectFunctor = delegate (Object a)
      {
        p.Changed -= prop.RaiseEvent;
      };

      return prop;
    }

    /// <summary>
    /// Offers prop with values typed as object. Reading boxes the value, and writing casts it back
    /// to R, so a value of another type throws InvalidCastException. Settable and value type are
    /// reused from prop unchanged.
    /// </summary>
    public static IProperty<T, object> ConvertProperty<T, R>(IProperty<T, R> prop)
    {
      ConcatProperties<T, R, object> nP = new ConcatProperties<T, R, object>();
      nP.SetInnerProperty(prop);
      nP.SetOuterFunction(delegate (R r)
                          {
                            return (object)r;
                          });
      nP.SettableFunction = prop.SettableFunction;
      nP.SetOuterSetFunction(delegate (object v)
                             {
                               return (R)v;
                             });
      nP.ValueTypeFunction = prop.ValueTypeFunction;

      return nP;
    }

    public static IProperty<T, object> ConcatTypeToStringProperty<T, R>(IProperty<T, R> prop)
    {
      // Both functions are captured once, so later replacements of prop's getter or value type
      // function are not seen. The result is read-only.
      IFunction<T, R> getter = prop.GetterFunction;
      IFunction<T, IType> f = prop.ValueTypeFunction;
      Functor<T, IType> valueTypeFunctor = delegate { return null; };
      if (f != null) {
        valueTypeFunctor = f.Apply;
      }

      SimpleProperty<T, object> newProp = new SimpleProperty<T, object>();
      newProp.SetGetterFunction(delegate (T t)
                                {
                                  R v = getter.Apply(t);
                                  IType type = valueTypeFunctor(t);
                                  if (type == null) {
                                    return (object)v;
                                  }
                                  // Values whose element has an IType come back as its string
                                  // form; the others come back as they are, boxed.
                                  return type.ValueToString(v);
                                });
      VoidFunctor<object, PropertyChangedEventArgs<T, R>> eH = delegate (object sender, PropertyChangedEventArgs<T, R> eA)
                                                              {
                                                                newProp.RaiseEvent(null);
                                                              };
      newProp.ChangedWrapper.ConnectFunctor = delegate (Object a)
                                              {
                                                prop.Changed += eH;
                                              };
      newProp.ChangedWrapper.UnConnectFunctor = delegate (Object a)
                                                {
                                                  prop.Changed -= eH;
                                                };
      return newProp;
    }

    #region CombineLazy

    /// <summary>
    /// Boolean fold that stops early: testFor false gives AND and true gives OR. It stops at the
    /// first operand equal to testFor and returns testFor XOR invert. If none matches it returns
    /// invert == testFor. For example, AND over [true, false, x] stops at false and returns false,
    /// or true when inverted (NAND); x is never read.
    /// </summary>
    private static IProperty<T, bool> CombineLazyOp<T>(IEnumerable<IProperty<T, bool>> eN, bool testFor, bool invert)
    {
      if (!invert) {
        // special cases
        long count = Enumerable.CompareEnumerables.Count1(eN, 2);
        if (count == 0) {
          // With no operands, AND is constantly true and OR constantly false.
          return GenericProperty<T, bool>(x => !testFor);
        }
        if (count == 1) {
          // A single operand is returned itself, not wrapped.
          return Enumerable.CompareEnumerables.AccessIndex(eN, 0);
        }
      }

      SimpleProperty<T, bool> prop = new SimpleProperty<T, bool>();
      prop.SetGetterFunction(delegate (T t)
                             {
                               // eN is enumerated again on every read and on every connect, so a
                               // sequence that yields different items each time gives different
                               // operands.
                               foreach (IProperty<T, bool> p in eN) {
                                 if (p.GetterFunction.Apply(t) == testFor) {
                                   return (invert ^ testFor);
                                 }
                               }
                               return (invert == testFor);
                             });

      VoidFunctor<object, PropertyChangedEventArgs<T, bool>> eH = delegate (object o,
                                                                            PropertyChangedEventArgs<T, bool> p)
                                                                  {
                                                                    prop.RaiseEvent(null);
                                                                  };
      // Every operand's Changed is subscribed, including operands that short-circuiting skips when
      // reading.
      prop.ChangedWrapper.AddConnectFunctors(delegate(Object a)
      {
        foreach (IProperty<T, bool> p in eN) {
          p.Changed += eH;
        }
      },
      delegate(Object a)
      {
        foreach (IProperty<T, bool> p in eN) {
          p.Changed -= eH;
        }
      });

      return prop;
    }

    /// <summary>
    /// AND of all operands, NAND when invert is true.
    /// </summary>
    public static IProperty<T, bool> CombineLazyAnd<T>(IEnumerable<IProperty<T, bool>> eN, bool invert)
    {
      return CombineLazyOp<T>(eN, false, invert);
    }

    /// <summary>
    /// OR of all operands, NOR when invert is true.
    /// </summary>
    public static IProperty<T, bool> CombineLazyOr<T>(IEnumerable<IProperty<T, bool>> eN, bool invert)
    {
      return CombineLazyOp<T>(eN, true, invert);
    }

    #endregion

    #region Concat

    /// <summary>
    /// Chains a lookup with a property. When inner maps t to some u, the functions come from outer
    /// at u through ConcatProperties; otherwise they come from defaultProperty. inner runs once to
    /// dispatch and again inside innerProp, so it must give the same answer both times.
    /// </summary>
    public static IProperty<T, V> Concat<T, U, V>(FunctorO<U, T, bool> inner,
                                                      IProperty<U, V> outer, IProperty<T, V> defaultProperty)
    {
      // The fallback reads default(V), is never settable, refuses every setting and has no value
      // type.
      if (defaultProperty == null) {
        SimpleProperty<T, V> prop = SimpleProperty<T, V>.CreateWithDictionary();
        prop.SetGetterFunction(delegate { return default(V); });
        prop.SetSettableFunction(delegate { return Bool3.False; });
        prop.SetSetterFunction(delegate { return false; });
        prop.SetValueTypeFunction(delegate { return null; });
        defaultProperty = prop;
      }

      ConcatProperties<T, U, V> innerProp = new ConcatProperties<T, U, V>();
      innerProp.SetInnerFunction(delegate (T t)
                                {
                                  U u;
                                  inner(out u, t);
                                  return u;
                                });
      innerProp.SetOuterProperty(outer);

      // The choice between innerProp and defaultProperty is made per element on each call, not
      // once.
      DispatchProperty<T, V> dp = new DispatchProperty<T, V>(delegate (T t)
                                                              {
                                                                U u;
                                                                if (inner(out u, t)) {
                                                                  return innerProp;
                                                                }
                                                                return defaultProperty;
                                                              });
      dp.SetAdditionalInformationFunctorsWithDictionary(null);

      return dp;
    }

    /// <summary>
    /// Every function forwards to outer at the first child of t in inner. With no children or a
    /// null sequence, reading gives default(R), settable gives False, setting gives false and the
    /// value type is emptyType. For example, children [c1, c2] read outer at c1, and c2 is ignored.
    /// </summary>
    public static IProperty<T, R> ConcatIPropertyAndIForest<T, R>(IProperty<T, R> outer, IForest<T> inner)
    {
      SimpleProperty<T, R> prop = SimpleProperty<T, R>.CreateWithDictionary();
      prop.SetGetterFunction(delegate (T t)
                              {
                                IEnumerable<T> eN = inner.Children(t);
                                if (eN == null || Enumerable.CompareEnumerables.HasAtMostCountValues<T>(eN, 0)) {
                                  return default(R);
                                }
                                return outer.GetterFunction.Apply(Enumerable.CompareEnumerables.AccessIndex<T>(eN, 0));
                              });

      prop.SetSettableFunction(delegate (T t)
                                {
                                  IEnumerable<T> eN = inner.Children(t);
                                  if (eN == null || Enumerable.CompareEnumerables.HasAtMostCountValues<T>(eN, 0)) {
                                    return Bool3.False;
                                  }
                                  return outer.SettableFunction.Apply(Enumerable.CompareEnumerables.AccessIndex<T>(eN, 0));
                                });

      prop.SetSetterFunction(delegate (Pair<T, R> p)
                                {
                                  IEnumerable<T> eN = inner.Children(p.First);
                                  if (eN == null || Enumerable.CompareEnumerables.HasAtMostCountValues<T>(eN, 0)) {
                                    return false;
                                  }
                                  return outer.SetterFunction.Apply(FTuple.Get(Enumerable.CompareEnumerables.AccessIndex<T>(eN, 0), p.Second));
                                });

      prop.SetValueTypeFunction(delegate (T t)
                                {
                                  IEnumerable<T> eN = inner.Children(t);
                                  if (eN == null || Enumerable.CompareEnumerables.HasAtMostCountValues<T>(eN, 0)) {
                                    return ITypeServicePoint.emptyType;
                                  }
                                  return outer.ValueTypeFunction.Apply(Enumerable.CompareEnumerables.AccessIndex<T>(eN, 0));
                                });

      // Both handlers are built by EventHandlerHelper with prop passed in as prop1, and raise its
      // event with null args.
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eHF =
            EventHandlerHelper.Create(delegate(IForest<T> sender1, ForestChangedEventArgs<T> eA1,
                                                SimpleProperty<T, R> prop1)
                                        {
                                          prop1.RaiseEvent(null);
                                        }, prop);

      VoidFunctor<object, PropertyChangedEventArgs<T, R>> eHP =
            EventHandlerHelper.Create(delegate (object sender1, PropertyChangedEventArgs<T, R> eA1,
                                                SimpleProperty<T, R> prop1)
                                        {
                                          prop1.RaiseEvent(null);
                                        }, prop);

      // Changes in either the forest or the outer property raise the combined property's event.
      prop.ChangedWrapper.ConnectFunctor = delegate (Object a)
      {
        inner.Changed += eHF;
        outer.Changed += eHP;
      };
      prop.ChangedWrapper.UnConnectFunctor = delegate (Object a)
      {
        inner.Changed -= eHF;
        outer.Changed -= eHP;
      };

      return prop;
    }

    #endregion

    /// <summary>
    /// Copies prop but replaces its value type function. dispatcher receives the element and prop's
    /// own value type function, or one returning null when prop has none, and picks the IType, so
    /// it can defer to, wrap or override the original. Additional information is read and written
    /// through prop.
    /// </summary>
    public static IProperty<T, R> CreateWithDispatchedValueFunction<T, R>(IProperty<T, R> prop,
                      Functor<T, Functor<T, IType>, IType> dispatcher)
    {
      SimpleProperty<T, R> newProp = new SimpleProperty<T, R>
      {
        AdditionalInformationFunctor = prop.AdditionalInformation, SetAdditionalInformationFunctor = prop.SetAdditionalInformation
      };

      // The value type function is set after SetFunctionsFromProperty, so it wins over whatever
      // that call installed.
      newProp.SetFunctionsFromProperty(prop);
      Functor<T, IType> oVTF = delegate(T a) { return null; };
      IFunction<T, IType> f = prop.ValueTypeFunction;
      if (f != null) {
        oVTF = f.Apply;
      }
      newProp.SetValueTypeFunction(t => dispatcher(t, oVTF));

      return newProp;
    }

    public static IProperty<T, R> CreateWithDispatchedValueFunction<T, R>(IProperty<T, R> prop,
                                                        string name, IFunction<string, object> args)
    {
      // The dispatcher comes from ITypeServicePoint, built from the role name and its arguments.
      return CreateWithDispatchedValueFunction<T, R>(prop, ITypeServicePoint.GenerateRoleBasedDispatcher<T>(name, args));
    }
  }
}
