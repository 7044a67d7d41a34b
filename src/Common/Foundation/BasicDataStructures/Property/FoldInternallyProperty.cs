/*
 * Computes a value for an input by first asking one property for the collection of elements that
 * belong to that input. It then folds over those elements with a FoldProperty built on the
 * per-element property. The getter, settable check, setter and value type each fetch the elements
 * for the input and delegate to the matching function of the inner FoldProperty. Its element
 * selector is the identity, so it works on the collection as given. The write-only accumulator and
 * exception settings forward to that inner fold. Change events from both inner properties are
 * handled only while connected and are re-raised with null arguments.
 */
using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;



namespace torneTec.Common.Foundation.BasicDataStructures.Property
    {
        /// <summary>
        /// Folds over the elements of a collection by applying the given 
        /// combine property to each element.
        /// </summary>
        /// <typeparam name="T">The input type.</typeparam>
        /// <typeparam name="T1">The enumerable element type.</typeparam>
        /// <typeparam name="R">The return type.</typeparam>
        /// <typeparam name="R1">The inner combine type.</typeparam>
        [System.Runtime.InteropServices.ComVisible(false)]
        public class FoldInternallyProperty<T, T1, R, R1> : SimpleProperty<T, R>
        {
            /// <summary>
            /// Stored and cleared through DisposableBase.ReplaceAndReferenceCount, both in the
            /// constructor and in Dispose, rather than by plain assignment.
            /// </summary>
            private IProperty<T, System.Collections.Generic.IEnumerable<T1>> foldedElementsProperty;
            private FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1> foldProperty;

            /// <summary>
            /// These write-only settings go straight to foldProperty, so they can be used only
            /// before Dispose, which sets foldProperty to null.
            /// </summary>
            public R ExceptionValue
            {
                set
                {   
                    foldProperty.ExceptionValue = value;                    
                }
            }
            public Functor<IType, R1, object> CreateAccumulatorFunctor
            {
                set
                {
                    foldProperty.CreateAccumulatorFunctor = value;
                }
            }
            public FunctorR<object, IType, R1, bool> AddToAccumulatorFunctor
            {
                set
                {
                    foldProperty.AddToAccumulatorFunctor = value;
                }
            }
            public Functor<object, R> ExtractFromAccumulatorFunctor
            {
                set
                {
                    foldProperty.ExtractFromAccumulatorFunctor = value;
                }
            }
            public Functor<IType, R1, object> CreateTypeAccumulatorFunctor
            {
                set
                {
                    foldProperty.CreateTypeAccumulatorFunctor = value;
                }
            }
            public FunctorR<object, IType, R1, bool> AddToTypeAccumulatorFunctor
            {
                set
                {
                    foldProperty.AddToTypeAccumulatorFunctor = value;
                }
            }
            public Functor<object, IType> ExtractFromTypeAccumulatorFunctor
            {
                set
                {
                    foldProperty.ExtractFromTypeAccumulatorFunctor = value;
                }
            }

            /// <summary>
            /// Switches the fold to gather-all mode. The value accumulators become the FoldProperty
            /// gather-all statics, with combineFunctor deciding the final value. On the type side
            /// only the extractor is set, from combineTypeFunctor, while the create and add type
            /// functors are cleared to null.
            /// </summary>
            public void SetGatherAllAccumulatorFunctors(
                Functor<IFunction<TypedValue<object>, int>, IType> combineTypeFunctor,
                Functor<IFunction<TypedValue<object>, int>, R> combineFunctor)
            {
                foldProperty.CreateAccumulatorFunctor = FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1>.CreateAccumulatorGatherAll;
                foldProperty.AddToAccumulatorFunctor = FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1>.AddToAccumulatorGatherAll;
                foldProperty.ExtractFromAccumulatorFunctor = FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1>.GetExtractFromAccumulatorGatherAll(combineFunctor);
                foldProperty.CreateTypeAccumulatorFunctor = null;
                foldProperty.AddToTypeAccumulatorFunctor = null;
                foldProperty.ExtractFromTypeAccumulatorFunctor = FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1>.GetExtractTypeFromAccumulatorGatherAll(combineTypeFunctor);
            }

            public FoldInternallyProperty(
                IProperty<T, System.Collections.Generic.IEnumerable<T1>> foldedElementsProperty,
                IProperty<T1, R1> foldedProperty)
              : base()
            {
                // The this. qualifier is needed because the parameter has the same name as the
                // field; the lambdas below use it for the same reason.
                Misc.DisposableBase.ReplaceAndReferenceCount(ref this.foldedElementsProperty, foldedElementsProperty);                
                // The selector (eN) => eN passes the enumerable through unchanged: for elements a,
                // b, c the fold runs over a, b, c.
                foldProperty = new FoldProperty<System.Collections.Generic.IEnumerable<T1>, T1, R, R1>(foldedProperty, (eN) => eN);

                // The handlers on both inner properties are added when ChangedWrapper connects and
                // removed when it disconnects, so they exist only between those two calls.
                ChangedWrapper.SetConnectFunctors(
                    (a) =>
                    {
                        this.foldedElementsProperty.Changed += ElementsChangedEventHandler;
                        foldProperty.Changed += FoldPropertyChangedEventHandler;
                    },
                    (a) =>
                    {
                        this.foldedElementsProperty.Changed -= ElementsChangedEventHandler;
                        foldProperty.Changed -= FoldPropertyChangedEventHandler;
                    });


                base.SetGetterFunction(Apply);
                base.SetSettableFunction(IsSettable);
                base.SetSetterFunction(DoSet);
                base.SetValueTypeFunction(GetValueType);
            }

            private System.Collections.Generic.IEnumerable<T1> GetElements(T t)
            {
                return foldedElementsProperty.GetterFunction.Apply(t);
            }
            private R Apply(T t)
            {
                System.Collections.Generic.IEnumerable<T1> elements = GetElements(t);
                return foldProperty.GetterFunction.Apply(elements);
            }


            private FundamentalTypes.Bool3 IsSettable(T t)
            {
                System.Collections.Generic.IEnumerable<T1> elements = GetElements(t);
                return foldProperty.SettableFunction.Apply(elements);
            }
            /// <summary>
            /// The input in the pair is replaced by its elements while the new value is kept: (t,
            /// r) becomes (GetElements(t), r) before the fold's setter is applied.
            /// </summary>
            private bool DoSet(FundamentalTypes.Pair<T, R> p)
            {
                System.Collections.Generic.IEnumerable<T1> elements = GetElements(p.First);
                FundamentalTypes.Pair<System.Collections.Generic.IEnumerable<T1>, R> p1 =
                    FundamentalTypes.FTuple.Get(
                    elements,
                    p.Second);
                return foldProperty.SetterFunction.Apply(p1);
                
            }
            private IType GetValueType(T t)
            {
                System.Collections.Generic.IEnumerable<T1> elements = GetElements(t);
                return foldProperty.ValueTypeFunction.Apply(elements);
            }
           
            

            /// <summary>
            /// A change in either source may alter any result, so a general change with null
            /// arguments is raised.
            /// </summary>
            private void ElementsChangedEventHandler(object sender, PropertyChangedEventArgs<T, System.Collections.Generic.IEnumerable<T1>> eA)
            {
                RaiseEvent(null);
            }
            
            private void FoldPropertyChangedEventHandler(object sender, PropertyChangedEventArgs<System.Collections.Generic.IEnumerable<T1>, R> eA)
            {
                RaiseEvent(null);
            }



            /// <summary>
            /// The base is disposed first, then the elements reference is released. foldProperty is
            /// cleared before its Dispose call, so a second Dispose finds null and skips it.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
                Misc.DisposableBase.ReplaceAndReferenceCount(ref foldedElementsProperty, null);
                var p = foldProperty;
                foldProperty = null;
                p?.Dispose();
            }
        }
    }
