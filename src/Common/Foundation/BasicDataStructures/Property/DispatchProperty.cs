/*
 * Presents one property whose behaviour for each input comes from another property, picked per
 * input by the dispatch functor. The constructor replaces every function the base class exposes
 * with a wrapper. These cover value, setter, settable, value type, string get and set, and
 * individual additional information. Each wrapper runs m_Dispatcher on the input, or on the first
 * part of a pair, and forwards to the matching function of the property it returns. Most
 * forwarding methods pass that property to RegisterWithProperty before using it. ReleaseProperties
 * runs on event raising, disconnection, reset and disposal.
 */
using System;

using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;



namespace torneTec.Common.Foundation.BasicDataStructures.Property
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public partial class DispatchProperty<T, R>
          : SimpleProperty<T, R>
        {
            private readonly object lockObject = new object ();
            /// <summary>
            /// Calls ReleaseProperties before raising, then forwards to the single-argument
            /// overload; the sender argument is not passed on.
            /// </summary>
            public override void RaiseEvent(object sender, PropertyChangedEventArgs<T, R> e)
            {
                ReleaseProperties();
                RaiseEvent(e);
            }
            /// <summary>
            /// The dispatch function.
            /// </summary>
            private Functor<T, BasicDataStructureInterfaces.IProperty<T, R>> m_Dispatcher;
            /// <summary>
            /// The set of all properties requested by Getter, Setter, Settable and ValueType
            /// to communicate changes to.
            /// </summary>
            private Set<BasicDataStructureInterfaces.IProperty<T, R>> m_DispatchedProperties;
            /// <summary>
            /// Turns a method that takes the input and the chosen property into a function of the
            /// input alone: each application runs the dispatcher on t and hands t and its property
            /// to f. For GetValue, U is R, so the result is an IFunction&lt;T, R&gt;.
            /// </summary>
            private BasicDataStructureInterfaces.IFunction<T, U> GenerateFunction<U>(Functor<T, BasicDataStructureInterfaces.IProperty<T, R>, U> f)
            {
                return new Function.SimpleFunction<T, U>(new Functor<T, U>((t) => { BasicDataStructureInterfaces.IProperty<T, R> prop = m_Dispatcher.Invoke(t); return f.Invoke(t, prop);}));
            }
            /// <summary>
            /// Pair variant used for setters: the dispatcher sees only p.First, while f receives
            /// the whole pair, so the new value in p.Second reaches the chosen property.
            /// </summary>
            private BasicDataStructureInterfaces.IFunction<FundamentalTypes.Pair<T, U>, bool> GenerateFunction<U>(Functor<FundamentalTypes.Pair<T, U>, BasicDataStructureInterfaces.IProperty<T, R>, bool> f)
            {
                return new Function.SimpleFunction<FundamentalTypes.Pair<T, U>, bool>(new Functor<FundamentalTypes.Pair<T, U>, bool>((p) =>
                {
                    BasicDataStructureInterfaces.IProperty<T, R> prop = m_Dispatcher.Invoke(p.First);
                    return f.Invoke(p, prop);
                }
                ));
            }


            /// <summary>
            /// Installs the per-key additional-information getter and setter. Both dispatch on the
            /// input T, which in the setter's nested pair is p.First.First; for ((t, "key"), value)
            /// the property is chosen by t alone.
            /// </summary>
            private void SetIndividualAdditionalInformationFunctors()
            {

                Functor<FundamentalTypes.Pair<T, System.String>, System.Object> iaiF = (p) =>
                {
                    BasicDataStructureInterfaces.IProperty<T, R> prop = m_Dispatcher.Invoke(p.First);
                    return GetIndividualAdditionalInformation(p, prop);
                };
                IndividualAdditionalInformationFunction = new Function.SimpleFunction<FundamentalTypes.Pair<T, System.String>, System.Object>(iaiF);

                Functor<FundamentalTypes.Pair<FundamentalTypes.Pair<T, System.String>, System.Object>, System.Boolean> iaiSF = (p) =>
                {
                    BasicDataStructureInterfaces.IProperty<T, R> prop = m_Dispatcher.Invoke(p.First.First);
                    return SetIndividualAdditionalInformation(p, prop);
                };
                IndividualAdditionalInformationSetterFunction = new Function.SimpleFunction<FundamentalTypes.Pair<FundamentalTypes.Pair<T, System.String>, System.Object>, System.Boolean>(iaiSF);
            }

            /// <summary>
            /// Returns null when the chosen property has no such function. Otherwise the property
            /// goes through RegisterWithProperty by reference, and if that call hands back a
            /// different instance, the function is read again from the replacement. GetValueType,
            /// GetValue and GetAsString follow the same pattern.
            /// </summary>
            private System.Object GetIndividualAdditionalInformation(FundamentalTypes.Pair<T, String> p, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<FundamentalTypes.Pair<T, String>, System.Object> iaiF = prop.IndividualAdditionalInformationFunction;
                if (iaiF == null)
                    return null;
                BasicDataStructureInterfaces.IProperty<T, R> r = prop;
                RegisterWithProperty(ref r);
                if (!ReferenceEquals(prop, r))
                    iaiF = r.IndividualAdditionalInformationFunction;
                return iaiF.Apply(p);
            }

            /// <summary>
            /// Same pattern as GetIndividualAdditionalInformation, but returns false instead of
            /// null when there is no setter function.
            /// </summary>
            private bool SetIndividualAdditionalInformation(FundamentalTypes.Pair<FundamentalTypes.Pair<T, String>, System.Object> p, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<FundamentalTypes.Pair<FundamentalTypes.Pair<T, String>, System.Object>, System.Boolean> iaiSF = prop.IndividualAdditionalInformationSetterFunction;
                if (iaiSF == null)
                    return false;
                BasicDataStructureInterfaces.IProperty<T, R> r = prop;
                RegisterWithProperty(ref r);
                if (!ReferenceEquals(prop, r))
                    iaiSF = r.IndividualAdditionalInformationSetterFunction;
                return iaiSF.Apply(p);
            }

            private BasicDataStructureInterfaces.IType GetValueType(T t, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<T, BasicDataStructureInterfaces.IType> vtF = prop.ValueTypeFunction;
                if (vtF == null)
                    return null;
                BasicDataStructureInterfaces.IProperty<T, R> r = prop;
                RegisterWithProperty(ref r);
                if (!ReferenceEquals(prop, r))
                    vtF = r.ValueTypeFunction;
                return vtF.Apply(t);
            }
            /// <summary>
            /// A missing getter yields default(R), for example null for a reference type or 0 for
            /// int.
            /// </summary>
            private R GetValue(T t, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<T, R> gtF = prop.GetterFunction;
                if (gtF == null)
                    return default(R);
                BasicDataStructureInterfaces.IProperty<T, R> r = prop;
                RegisterWithProperty(ref r);
                if (!ReferenceEquals(prop, r))
                    gtF = r.GetterFunction;
                return gtF.Apply(t);
            }
            /// <summary>
            /// Returns false when the chosen property has no setter. Unlike the getters, it applies
            /// the setter without passing the property through RegisterWithProperty; SetAsString
            /// does the same.
            /// </summary>
            private bool SetValue(FundamentalTypes.Pair<T, R> p, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<FundamentalTypes.Pair<T, R>, bool> stF = prop.SetterFunction;
                if (stF == null)
                    return false;
                return stF.Apply(p);
            }
            /// <summary>
            /// Registers first, then reads from the possibly replaced property. The chosen
            /// property's own SettableFunction decides when present. Otherwise a property without a
            /// setter gives False and one with a setter gives Unknown.
            /// </summary>
            private FundamentalTypes.Bool3 Settable(T t, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                RegisterWithProperty(ref prop);
                BasicDataStructureInterfaces.IFunction<T, FundamentalTypes.Bool3> syF = prop.SettableFunction;
                if (syF != null)
                    return syF.Apply(t);
                if (prop.SetterFunction == null)
                    return FundamentalTypes.Bool3.False;
                return FundamentalTypes.Bool3.Unknown;
            }
            private System.String GetAsString(T t, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<T, System.String> gsF = prop.StringGetterFunction;
                if (gsF == null)
                    return null;
                BasicDataStructureInterfaces.IProperty<T, R> r = prop;
                RegisterWithProperty(ref r);
                if (!ReferenceEquals(prop, r))
                    gsF = r.StringGetterFunction;
                return gsF.Apply(t);
            }
            private bool SetAsString(FundamentalTypes.Pair<T, System.String> p, BasicDataStructureInterfaces.IProperty<T, R> prop)
            {
                BasicDataStructureInterfaces.IFunction<FundamentalTypes.Pair<T, System.String>, bool> stF = prop.StringSetterFunction;
                if (stF == null)
                    return false;
                return stF.Apply(p);
            }
            /// <summary>
            /// Creates a new DispatchProperty for the given dispatch function 
            /// using the default equality comparer for the dispatched properties.
            /// </summary>
            /// <param name="dispatcher">The created property dispatches using this function.</param>
            public DispatchProperty(Functor<T, BasicDataStructureInterfaces.IProperty<T, R>> dispatcher)
              : this(dispatcher, null)
            {
            }
            /// <summary>
            /// Creates a new DispatchProperty for the given dispatch function 
            /// using the given equality comparer for the dispatched properties.
            /// </summary>
            /// <param name="dispatcher">The created property dispatches using this function.</param>
            /// <param name="eC">Uses this function to decide if two properties are the same.</param>
            public DispatchProperty(Functor<T, BasicDataStructureInterfaces.IProperty<T, R>> dispatcher, System.Collections.Generic.IEqualityComparer<BasicDataStructureInterfaces.IProperty<T, R>> eC)
              : base()
            {
                // The additional-information functors are installed before m_Dispatcher is
                // assigned. The order is harmless because the lambdas read m_Dispatcher only when
                // applied, not when created.
                SetAdditionalInformationFunctorsWithDictionary(null);
                SetIndividualAdditionalInformationFunctors();
                m_Dispatcher = dispatcher;
                // eC may be null, as the one-argument constructor passes. It decides which
                // dispatched properties count as the same entry in the set.
                m_DispatchedProperties = new Set<BasicDataStructureInterfaces.IProperty<T, R>>(eC);

                ValueTypeFunction = GenerateFunction(GetValueType);
                GetterFunction = GenerateFunction(GetValue);
                // The explicit type argument selects the pair overload, because U appears only
                // inside the pair parameter and so cannot be inferred from the method group.
                SetterFunction = GenerateFunction<R>(SetValue);                
                SettableFunction = GenerateFunction(Settable);
                StringGetterFunction = GenerateFunction(GetAsString);
                StringSetterFunction = GenerateFunction<System.String>(SetAsString);

                // Connecting needs no work, since properties are registered as the forwarding
                // methods use them; disconnecting releases them.
                ChangedWrapper.ConnectFunctor = ConnectFunctor;
                ChangedWrapper.UnConnectFunctor = UnConnectFunctor;
            }

            private void ConnectFunctor(object t)
            {
                
            }
            private void UnConnectFunctor(object t)
            {
                ReleaseProperties();
            }

            /// <summary>
            /// Reset and disposal both release the dispatched properties before the base class does
            /// its own work.
            /// </summary>
            public override void ResetEventKnowledge()
            {
                ReleaseProperties();
                base.ResetEventKnowledge();
            }
            public override void Dispose()
            {
                ReleaseProperties();
                base.Dispose();
            }


            /// <summary>
            /// Produces, for T = int and R = string, "DispatchProperty&lt;Int32, String&gt;(…)"
            /// with the dispatcher's own ToString text inside the parentheses.
            /// </summary>
            public override System.String ToString()
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append("DispatchProperty<");
                b.Append(typeof(T).Name);
                b.Append(", ");
                b.Append(typeof(R).Name);
                b.Append(">(");
                b.Append(m_Dispatcher);
                b.Append(")");
                return b.ToString();
            }
        }
    }
