/*
 * Provides a property whose getter, setter, settability, value type, string conversion, additional
 * information and transactions are supplied as replaceable functions or objects. Most slots are
 * assigned through DisposableBase.ReplaceAndReferenceCount rather than plain assignment, and
 * Dispose empties them the same way. When a slot is empty the property falls back: transaction
 * calls go to the base class or do nothing, additional-information reads give null and writes give
 * false, and settability comes from the base. SetFunctionsFromProperty copies another property's
 * functions and forwards its changes, and the CreateWithDictionary factories keep additional
 * information in a dictionary.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    [ComVisible(false)]
    public class SimpleProperty<T, R>: PropertyBase<T, R>
    {
        private ITransaction m_TransactionImplementation;
        private Functor<string, object> m_AdditionalInformationFunctor;
        private Functor<string, object, bool> m_SetAdditionalInformationFunctor;
        private IFunction<T, IType> m_ValueTypeFunction;
        private IFunction<T, R> m_GetterFunction;
        private IFunction<T, Bool3> m_SettableFunction;
        private IFunction<Pair<T, R>, bool> m_SetterFunction;

        private IFunction<T, string> m_StringGetterFunction;
        private IFunction<Pair<T, string>, bool> m_StringSetterFunction;

        /// <summary>
        /// Additional information goes into a new dictionary with a null default function; the
        /// getter, setter and other functions stay empty until assigned.
        /// </summary>
        public static SimpleProperty<T, R> CreateWithDictionary()
        {
            SimpleProperty<T, R> res = new SimpleProperty<T,R>();
            res.SetAdditionalInformationFunctorsWithDictionary(null);
            return res;
        }
        /// <summary>
        /// prop must not be null; its AdditionalInformation becomes the dictionary's default
        /// function, and all functions and change forwarding are copied from it.
        /// </summary>
        public static SimpleProperty<T, R> CreateWithDictionary(IProperty<T, R> prop)
        {
            SimpleProperty<T, R> res = new SimpleProperty<T,R>();
            res.SetAdditionalInformationFunctorsWithDictionary(prop.AdditionalInformation);
            res.SetFunctionsFromProperty(prop);
            return res;
        }

        public virtual ITransaction TransactionImplementation
        {
            get{return m_TransactionImplementation;}
            set
            {
                DisposableBase.ReplaceAndReferenceCount(ref m_TransactionImplementation, value);
            }
        }
        public virtual Functor<string, object> AdditionalInformationFunctor
        {
            get{return m_AdditionalInformationFunctor;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_AdditionalInformationFunctor, value);}
        }
        public virtual Functor<string, object, bool> SetAdditionalInformationFunctor
        {
            get{return m_SetAdditionalInformationFunctor;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_SetAdditionalInformationFunctor, value);}
        }

        public override IFunction<Pair<T, string>, object> IndividualAdditionalInformationFunction
        {
            get; set;
        }
        /// <summary>
        /// A null functor clears the function instead of wrapping null.
        /// </summary>
        public void SetIndividualAdditionalInformationFunction(Functor<Pair<T, string>, object> f)
        {
            IndividualAdditionalInformationFunction = (f!=null)?new SimpleFunction<Pair<T, string>, object>(f):null;
        }

        public override IFunction<Pair<Pair<T, string>, object>, bool> IndividualAdditionalInformationSetterFunction
        {
            get; set;
        }
        public void SetIndividualAdditionalInformationSetterFunction(Functor<Pair<Pair<T, string>, object>, bool> f)
        {
            IndividualAdditionalInformationSetterFunction = (f!=null)?new SimpleFunction<Pair<Pair<T, string>, object>, bool>(f):null;
        }

        /// <summary>
        /// Both functors are bound to the same dictionary, so a value written through
        /// SetAdditionalInformation is read back through AdditionalInformation; the argument
        /// becomes the dictionary's default function.
        /// </summary>
        public virtual void SetAdditionalInformationFunctorsWithDictionary(Functor<string, object> defaultAdditionalInformationFunctor) 
        {
            ExtendedDictionary<string, object> xD = new ExtendedDictionary<string, object>();
            xD.SetDefaultFunction(defaultAdditionalInformationFunctor);
            AdditionalInformationFunctor = new Functor<string, object>(xD.Apply);
            SetAdditionalInformationFunctor = new Functor<string, object, bool>(xD.Set);
        }

        /// <summary>
        /// Only references are copied: most functions go through the reference-counting setters,
        /// while SettableFunction and the two individual additional-information functions are
        /// assigned directly.
        /// </summary>
        public void SetFunctionsFromProperty(IProperty<T, R> prop)
        {
            GetterFunction = prop.GetterFunction;
            SetterFunction = prop.SetterFunction;
            SettableFunction = prop.SettableFunction;
            ValueTypeFunction = prop.ValueTypeFunction;
            StringGetterFunction = prop.StringGetterFunction;
            StringSetterFunction = prop.StringSetterFunction;
            IndividualAdditionalInformationFunction = prop.IndividualAdditionalInformationFunction;
            IndividualAdditionalInformationSetterFunction = prop.IndividualAdditionalInformationSetterFunction;
            // Both functors use the same method group, so the -= removes exactly the delegate
            // added by +=, and prop's changes are re-raised here with prop's own event arguments.
            ChangedWrapper.ConnectFunctor = delegate(object a) { prop.Changed += ChangedImplementation; };
            ChangedWrapper.UnConnectFunctor = delegate(object a) { prop.Changed -= ChangedImplementation; };
        }

        /// <summary>
        /// Forwards a change of the property the functions were taken from as a change of this one.
        /// </summary>
        private void ChangedImplementation(object sender, PropertyChangedEventArgs<T, R> eA)
        {
            RaiseEvent(eA);
        }

        /// <summary>
        /// addInfos must not be null; both functors are bound to its methods, so additional
        /// information is read from and written to that object.
        /// </summary>
        public void SetAdditionalInformationFunctors(IAdditionalInformation addInfos)
        {
            SetAdditionalInformationFunctor = new Functor<string, object, bool>(addInfos.SetAdditionalInformation);
            AdditionalInformationFunctor = new Functor<string, object>(addInfos.AdditionalInformation);
        }

        public SimpleProperty()
        {
        }

        /// <summary>
        /// Without a transaction implementation, beginning a transaction does nothing and
        /// EndTransaction returns null as its undo.
        /// </summary>
        public override void BeginTransaction(bool undoRequested)
        {
            if(m_TransactionImplementation == null)
                return;
            m_TransactionImplementation.BeginTransaction(undoRequested);
        }

        public override IUndo EndTransaction()
        {
            if(m_TransactionImplementation == null)
                return null;
            return m_TransactionImplementation.EndTransaction();
        }

        public override ITransactionInstance BeginReadTransaction()
        {
            // The field is copied to a local so the null check and the call use the same object
            // even if TransactionImplementation is replaced in between; without one, the base
            // class handles the transaction. The same pattern holds for the five methods that
            // follow.
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
               return base.BeginReadTransaction();
            return transactionImpl.BeginReadTransaction();
        }

        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
               return base.BeginReadTransaction(tS, out tI);
            return transactionImpl.BeginReadTransaction(tS, out tI);
        }

        public override ITransactionInstance BeginWriteTransaction()
        {
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
               return base.BeginWriteTransaction();
            return transactionImpl.BeginWriteTransaction();
        }

        public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
                return base.BeginWriteTransaction(tS, out tI);
            return transactionImpl.BeginWriteTransaction(tS, out tI);
        }

        public override void EndReadTransaction(ITransactionInstance tI)
        {
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
               base.EndReadTransaction(tI);
            else
                transactionImpl.EndReadTransaction(tI);
        }

        public override void EndWriteTransaction(ITransactionInstance tI)
        {
            ITransaction transactionImpl = m_TransactionImplementation;
            if(transactionImpl == null)
                base.EndWriteTransaction(tI);
            else
                transactionImpl.EndWriteTransaction(tI);
        }

        /// <summary>
        /// With no functor, every name reads as null, just as SetAdditionalInformation reports
        /// false when its functor is missing.
        /// </summary>
        public override object AdditionalInformation(string name)
        {
            if(m_AdditionalInformationFunctor == null)
                return null;
            return m_AdditionalInformationFunctor(name);
        }

        public override bool SetAdditionalInformation(string name, object v)
        {
            if(SetAdditionalInformationFunctor == null)
                return false;
            return SetAdditionalInformationFunctor(name, v);
        }

        public override IFunction<T, IType> ValueTypeFunction
        {
            get{return m_ValueTypeFunction;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_ValueTypeFunction, value);}
        }

        /// <summary>
        /// f is passed to SimpleFunction even when null; the setter and string setters below do the
        /// same, while SetGetterFunction and SetSettableFunction empty the slot on null.
        /// </summary>
        public virtual void SetValueTypeFunction(Functor<T, IType> f)
        {   
            ValueTypeFunction = new SimpleFunction<T, IType>(f);
        }

        public override IFunction<T, R> GetterFunction
        {
            get{return m_GetterFunction;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_GetterFunction, value);}
        }

        /// <summary>
        /// A null functor empties the getter rather than wrapping null.
        /// </summary>
        public virtual void SetGetterFunction(Functor<T, R> f)
        {
            if(f == null)
                GetterFunction = null;
            else
                GetterFunction = new SimpleFunction<T, R>(f);
        }

        public override IFunction<T, Bool3> SettableFunction
        {
            // An empty slot falls back to the base class's settability, so reading this never
            // depends on a function having been assigned.
            get
            {
                IFunction<T, Bool3> settableFunction = m_SettableFunction;
                if(settableFunction == null)
                    return base.SettableFunction;
                return settableFunction;
            }
            set
            {
                // The function is stored directly, without ReplaceAndReferenceCount.
                m_SettableFunction = value;
            }
        }

        public virtual void SetSettableFunction(Functor<T, Bool3> f)
        {
            if(f == null)
                SettableFunction = null;
            else
                SettableFunction = new SimpleFunction<T, Bool3>(f);
        }

        public override IFunction<Pair<T, R>, bool> SetterFunction
        {
            get{return m_SetterFunction;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_SetterFunction, value);}
        }        

        public virtual void SetSetterFunction(Functor<Pair<T, R>, bool> f)
        {   
            SetterFunction = new SimpleFunction<Pair<T, R>, bool>(f);
        }

        public override IFunction<T, string> StringGetterFunction
        {
            get{return m_StringGetterFunction;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_StringGetterFunction, value);}
        }

        public virtual void SetStringGetterFunction(Functor<T, string> f)
        {
            StringGetterFunction = new SimpleFunction<T, string>(f);
        }

        public override IFunction<Pair<T, string>, bool> StringSetterFunction
        {
            get{return m_StringSetterFunction;}
            set{DisposableBase.ReplaceAndReferenceCount(ref m_StringSetterFunction, value);}
        }

        public virtual void SetStringSetterFunction(Functor<Pair<T, string>, bool> f)
        {   
            StringSetterFunction = new SimpleFunction<Pair<T, string>, bool>(f);
        }

        public override void Dispose()
        {
            // The base is disposed first; each slot is then set to null through its property, so
            // the old values pass through ReplaceAndReferenceCount.
            base.Dispose();
            AdditionalInformationFunctor = null;
            SetAdditionalInformationFunctor = null;
            GetterFunction = null;
            SetterFunction = null;
            StringGetterFunction = null;
            StringSetterFunction = null;
            TransactionImplementation = null;
            ValueTypeFunction = null;
        }

        public override string ToString() 
        {
            // The text is built from DebugHelper's debug id and tag, giving the form
            // SimpleProperty(id, tag).
            StringBuilder str = new StringBuilder();
            str.Append("SimpleProperty(");
            str.Append(DebugHelper.GetDebugId(this));
            str.Append(", ");
            str.Append(DebugHelper.GetDebugTag(this));
            str.Append(")");
            return str.ToString();
        }
    }
}
