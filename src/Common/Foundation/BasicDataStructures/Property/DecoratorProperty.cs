/*
 * Forwards every member of a property to one wrapped property, making a transparent layer that
 * subclasses can override one member at a time, as the delaying subclass does. The wrapped
 * property is fixed at construction through a private setter, which moves the change subscription
 * along with it, so its change events appear as this property's own. Function reads, additional
 * information and transaction calls return null or false, or do nothing, when no property is
 * wrapped. Resets of event knowledge are passed down to the wrapped property before this object's
 * own state is reset.
 */
using System;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.FundamentalTypes;

using System.Runtime.InteropServices;


namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// The DecoratorProperty is a decorator to an other property. Similar to the AbstractDecoratorFunction it simply encapsulates all methods and delegates them to the decorated object. It furthermore allows connecting to a free PropertyChangedEventHandler that can be set by ConnectFunctor.
    /// </summary>
    /// <typeparam name="R"></typeparam>
    /// <typeparam name="T"></typeparam>
    [ComVisibleAttribute(false)]    
    public class DecoratorProperty<T, R>
        : PropertyBase<T, R>, IProperty<T, R>, ITransaction, IAdditionalInformation
    {
        /// <summary>
        /// Set only through Decorated, which keeps the change subscription in step with this field.
        /// </summary>
        private IProperty<T, R> m_Decorated;

        public IProperty<T, R> Decorated
        {
            get { return m_Decorated; }
            // removed from Interface, use constructor set the only way to set Decorated
            private set
            {
                // Changes of the decorated property are forwarded as changes of this one.
                if (m_Decorated != null)
                    m_Decorated.Changed -= RaiseEvent;
                // Detaching from the old property before the swap and attaching to the new one
                // after it leaves a single forwarding handler, and none when value is null.
                ReplaceAndReferenceCount(ref m_Decorated, value);
                if (m_Decorated != null)
                    m_Decorated.Changed += RaiseEvent;
            }
        }

        /// <summary>
        /// A null prop is accepted; the getters then return null and the transaction calls do
        /// nothing.
        /// </summary>
        public DecoratorProperty(IProperty<T, R> prop)
        {
            Decorated = prop;
        }


        #region Property
        public override object AdditionalInformation(string name)
        {
            if (m_Decorated == null)
                return null;
            return m_Decorated.AdditionalInformation(name);
        }
        public override bool SetAdditionalInformation(string name, object v)
        {
            if (m_Decorated == null)
                return false;
            return m_Decorated.SetAdditionalInformation(name, v);
        }
        public override IFunction<Pair<T, string>, Object> IndividualAdditionalInformationFunction
        {
            get { return m_Decorated.IndividualAdditionalInformationFunction; }
            // Replacing the individual functions is refused with NotSupportedException because
            // they belong to the wrapped property.
            set { throw new NotSupportedException(); }
        }
        public override IFunction<Pair<Pair<T, string>, Object>, bool> IndividualAdditionalInformationSetterFunction
        {
            get { return m_Decorated.IndividualAdditionalInformationSetterFunction; }
            set { throw new NotSupportedException(); }
        }

        public override IFunction<T, IType> ValueTypeFunction
        {
            get 
            {
                if (m_Decorated == null)
                    return null;
                return m_Decorated.ValueTypeFunction;
            }
        }
        public override IFunction<T, R> GetterFunction
        {
            get
            {
                if (m_Decorated == null)
                    return null;
                // Returns the wrapped property's own getter object, so callers evaluate it
                // directly without going through this decorator.
                return m_Decorated.GetterFunction;
            }
        }
        public override IFunction<Pair<T, R>, bool> SetterFunction
        {
            get 
            {
                if (m_Decorated == null)
                    return null;
                return m_Decorated.SetterFunction;
            }
        }
        public override IFunction<T, Bool3> SettableFunction
        {
            get
            {
                if (m_Decorated == null)
                    return null;
                return m_Decorated.SettableFunction;
            }
        }
        public override IFunction<T, string> StringGetterFunction
        {
            get
            {
                if (m_Decorated == null)
                    return null;
                return m_Decorated.StringGetterFunction;
            }           
        }
        public override IFunction<Pair<T, string>, bool> StringSetterFunction
        {
            get
            {
                if (m_Decorated == null)
                    return null;
                return m_Decorated.StringSetterFunction;
            }
        }
        #endregion

        #region ITransaction
        public override void BeginTransaction(bool undoRequested)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.BeginTransaction(undoRequested);
        }
        /// <summary>
        /// Returns null when nothing is wrapped, so there is no undo record in that case.
        /// </summary>
        public override IUndo EndTransaction()
        {
            if (m_Decorated == null)
                return null;
            return m_Decorated.EndTransaction();
        }
        public override ITransactionInstance BeginReadTransaction()
        {
            if (m_Decorated == null)
                return null;
            // Cast to ITransaction to reach the Begin overloads; if the wrapped property does not
            // implement that interface, it throws InvalidCastException.
            return ((ITransaction)m_Decorated).BeginReadTransaction();
        }
        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            // Assigned first so that the out parameter is also set on the early return.
            tI = null;
            if (m_Decorated == null)
                return false;
            return ((ITransaction)m_Decorated).BeginReadTransaction(tS, out tI);
        }
        public override void EndReadTransaction(ITransactionInstance tI)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.EndReadTransaction(tI);
        }
        public override ITransactionInstance BeginWriteTransaction()
        {
            if (m_Decorated == null)
                return null;
            return ((ITransaction)m_Decorated).BeginWriteTransaction();
        }
        public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            tI = null;
            if (m_Decorated == null)
                return false;
            return ((ITransaction)m_Decorated).BeginWriteTransaction(tS, out tI);
        }
        public override void EndWriteTransaction(ITransactionInstance tI)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.EndWriteTransaction(tI);
        }
        #endregion

        /// <summary>
        /// Resets cascade down the chain: when the wrapped property is itself a PropertyBase, such
        /// as another decorator, its knowledge is reset before this one's.
        /// </summary>
        public override void ResetEventKnowledge()
        {
            //this cast prevents problems with recursive calls!
            PropertyBase<T,R> pB = m_Decorated as PropertyBase<T, R>;
            if (pB != null)
                pB.ResetEventKnowledge();

            base.ResetEventKnowledge();
        }


        public override void Dispose()
        {
            // The base cleanup runs while the wrapped property is still attached; only after it is
            // the forwarding handler removed and the field cleared.
            base.Dispose ();
            Decorated = null;

        }

    }

}
