/*
 * Wraps another property and hands every read, write, additional-information and transaction call
 * on to it unchanged, so it can be placed in front of a property to watch how it is used. Each
 * instance takes a sequence number from a static counter when it is built, and a public Name can
 * be set to tell instances apart. Change events of the wrapped property are forwarded through
 * RaiseEvent while it is attached. Most members return null or false, or do nothing, when no
 * property is wrapped.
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
    /// Debug class for debugging. The class can be used to decorate properties for analysis.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    [ComVisibleAttribute(false)]
    public class DebugProperty<T, R>
        : PropertyBase<T, R>, IProperty<T, R>, ITransaction, IAdditionalInformation
    {
        /// <summary>
        /// The counter is shared by all instances of the same closed generic type (same T and R);
        /// the first instance gets 0 and the next gets 1.
        /// </summary>
        static int s_ID = 0;
        int m_ID;
        /// <summary>
        /// A free label; no code here reads or writes it.
        /// </summary>
        public string Name;

        public IProperty<T, R> Decorated
        {
            get { return m_Decorated; }
            // removed from Interface, use constructor set the only way to set Decorated
            private set
            {
                // Changes of the decorated property are forwarded as changes of this one.
                if (m_Decorated != null)
                    m_Decorated.Changed -= RaiseEvent;
                // Unsubscribing before the swap and subscribing after it keeps exactly one handler
                // on the current wrapped property and none on a replaced one.
                ReplaceAndReferenceCount(ref m_Decorated, value);
                if (m_Decorated != null)
                    m_Decorated.Changed += RaiseEvent;
            }
        }

        private IProperty<T, R> m_Decorated;

        public DebugProperty(IProperty<T, R> prop)
        {
            m_ID = s_ID++;
            // Goes through the private setter rather than the field so that the change
            // subscription is made.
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
            // The individual additional-information functions come from the wrapped property and
            // cannot be replaced through this object.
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
            // The cast reaches the ITransaction overloads; if the wrapped property does not
            // implement ITransaction, it throws InvalidCastException.
            return ((ITransaction)m_Decorated).BeginReadTransaction();
        }
        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            // The out value is assigned before the null check so that every return path leaves it
            // set, as C# requires.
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
        /// Clearing Decorated first detaches the forwarding handler before the base class is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            Decorated = null;
            base.Dispose();
        }
    }

}
