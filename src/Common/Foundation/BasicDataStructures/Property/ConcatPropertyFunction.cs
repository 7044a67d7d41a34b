/*
 * Turns a property that maps T to M into one that maps T to R by running an IFunction<M, R> over
 * its results. Reads go through a getter built from the wrapped property's getter and the
 * function. Transactions and additional information are passed straight to the wrapped property.
 * Change notifications of the wrapped property are re-raised as this property's own, but only
 * while this property is connected to listeners.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// The Property decorates a property by a functor. The functor may have a different type or additional parameters, e.g. constanInitialized. This should not influence the associated Property. Furthermore, the decorated property should support transactions.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    /// <typeparam name="M"></typeparam>
    [ComVisibleAttribute(false)]
    public class ConcatPropertyFunction<T, M, R> : PropertyBase<T, R>
    {
        public static IProperty<T, R> Create(IFunction<M, R> func, IProperty<T, M> prop)
        { return new ConcatPropertyFunction<T, M, R>(func, prop); }



        /// <summary>
        /// Wraps a bare Functor in a SimpleFunction so that both factories end in the same
        /// constructor.
        /// </summary>
        public static IProperty<T, R> Create(Functor<M, R> func, IProperty<T, M> prop)
        { return new ConcatPropertyFunction<T, M, R>(new SimpleFunction<M,R>(func), prop); }

        public ConcatPropertyFunction(IFunction<M, R> func, IProperty<T, M> prop)
        {
            ReplaceAndReferenceCount(ref m_Function, func);
            ReplaceAndReferenceCount(ref m_Property, prop);

            // Subscribed to the wrapped property only while this property has listeners.
            ChangedWrapper.ConnectFunctor = delegate(object sender) { if (m_Property != null) m_Property.Changed += RaiseEvent; };
            // Removing RaiseEvent works because delegates made from the same method on the same
            // instance compare equal.
            ChangedWrapper.UnConnectFunctor = delegate(object sender) { if (m_Property != null) m_Property.Changed -= RaiseEvent; };
        }

        #region PropertyBase
        public override void BeginTransaction(bool undoRequested)
        {
            if (m_Property == null)
                return;
            m_Property.BeginTransaction(undoRequested);
        }
        public override IUndo EndTransaction()
        {
            if (m_Property == null)
                return null;
            return m_Property.EndTransaction();
        }
        public override object AdditionalInformation(string name)
        {
            if (m_Property == null)
                return null;
            return m_Property.AdditionalInformation(name);
        }
        public override bool SetAdditionalInformation(string name, object v)
        {
            if (m_Property == null)
                return false;
            return m_Property.SetAdditionalInformation(name, v);
        }
        public override IFunction<T, R> GetterFunction
        {
            get 
            {
                // Null is returned when either the wrapped property or its getter is absent, so
                // callers must check before evaluating.
                if (m_Property == null || m_Property.GetterFunction == null)
                    return null;
                // By the type arguments, the wrapped getter runs first (T to M) and m_Function
                // runs on its result (M to R); for example, a getter yielding 4 and a function
                // doubling it give 8.
                return new ConcatFunctions<T, M, R>(m_Function, m_Property.GetterFunction);
            }
        }

        #endregion

        private IProperty<T, M> m_Property;
        private IFunction<M, R> m_Function;

        /// <summary>
        /// The incoming arguments are typed for M and cannot be passed on as R arguments, so the
        /// change is re-raised without them.
        /// </summary>
        private void RaiseEvent(object sender, PropertyChangedEventArgs<T, M> eA)
        {
            RaiseEvent(null);
        }
    }
}
