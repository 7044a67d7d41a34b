/*
 * Extends SimpleProperty so that each write through the setter function and each
 * additional-information write is recorded as a changed key, and raises change events either at
 * once or batched per transaction. The setters of TransactionImplementation, SetterFunction and
 * SetAdditionalInformationFunctor wrap whatever they receive in decorators. These decorators share
 * three fields with the outer property: a nesting counter and two change dictionaries. While a
 * transaction is open the dictionaries exist and writes only mark their keys. When the outermost
 * EndTransaction brings the counter back to zero, the dictionaries are detached and sent in one
 * event. Outside a transaction, each write raises its own event with a one-key dictionary.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Simple implementation of two property
    ///  - supports change notification for additional information and for mapping
    ///  - the change notifications are limited to GetChangedByDomain etc not GetChangedByDomainValues 
    ///    combined with PreSet notifications are sufficient therefore
    /// The following aspects are not implemented:
    ///  - no support for add/remove of dependent properties
    ///  - no support for composite properties depending on this
    ///  - no minimal/maximal values
    ///  - no state/checksum support -> property owner or decorator needs to maintain this
    /// </summary>
    [ComVisible(false)]
    public class SimpleProperty2<T, R> : SimpleProperty<T, R>
    {

        /// <summary>
        /// Create simple storage based on the set getter/setter properties
        /// </summary>
        /// <returns></returns>
        public static SimpleProperty2<T, R> CreateSimpleStorage()
        {
            // Backs both getter and setter with one dictionary, so a value written through
            // SetterFunction can be read back through GetterFunction.
            SimpleProperty2<T, R> result = new SimpleProperty2<T, R>();
            ExtendedDictionary<T, R> storage = new ExtendedDictionary<T, R>();
            result.GetterFunction = storage;
            // Goes through the overridden SetterFunction setter, so storage.Set ends up wrapped in
            // SetterFunctionImplementation and every write reports its key.
            result.SetterFunction = new SimpleSetterFunction<Pair<T, R>, bool>(storage.Set);
            return result;
        }


        public SimpleProperty2()
        {
            // Even null passes through the override, so the base always holds a TransactionImpl,
            // here one with no inner transaction, and nesting and batching work without an outer
            // transaction.
            TransactionImplementation = null;
        }

        public override ITransaction TransactionImplementation
        {
            set
            {
                // Setting a new transaction resets the shared nesting counter in the
                // TransactionImpl constructor.
                base.TransactionImplementation = new TransactionImpl(value, this);
            }
        }

        public override Functor<string, object, bool> SetAdditionalInformationFunctor
        {
            set
            {
                //keep a reference to the original functor
                Functor<string, object, bool> originalFunctor = value;
                // The caller's functor is kept privately so SetAdditionInformationImplementation
                // can delegate to it after recording the name.
                m_SetAdditionalInformationFunctor = value;

                //but store the method below as publicly visible functor
                if (originalFunctor != null)
                {
                    // The base only sees the recording wrapper; a null value stays null, so no
                    // wrapper is installed.
                    originalFunctor = SetAdditionInformationImplementation;
                }
                base.SetAdditionalInformationFunctor = originalFunctor;
            }
        }

        public override IFunction<Pair<T, R>, bool> SetterFunction
        {
            set
            {
                IFunction<Pair<T, R>, bool> originalFunction = value;
                if (originalFunction != null)
                {
                    // Every non-null setter is decorated with change tracking before the base
                    // stores it.
                    originalFunction = new SetterFunctionImplementation(originalFunction, this);
                }
                base.SetterFunction = originalFunction;
            }
        }

        /// <summary>
        /// Used for lazyness in the sense that one does not need to create the Object additionally
        /// </summary>
        /// <param name="aIC"></param>
        /// <param name="fC"></param>
        public void RaiseEvent(IFunction<string, bool> aIC, IFunction<T, bool> fC)
        {
            // Both sets are placed on fresh args; either may be an empty dictionary, which the two
            // helpers below pass for the side that did not change.
            SimplePropertyChangedEventArgs<T, R> newArgs = new SimplePropertyChangedEventArgs<T, R>();
            newArgs.SetAdditionalInformationChanged(aIC);
            newArgs.SetChanged(fC);
            RaiseEvent(newArgs);
        }

        public void RaiseAdditionalInformationChanged(IFunction<string, bool> aIC)
        {
            // Passes an empty mapping-change set so listeners get a non-null Changed that names no
            // key.
            RaiseEvent(aIC, new ExtendedDictionaryBiDir<T, bool>());
        }

        public void RaiseMappingChanged(IFunction<T, bool> fC)
        {
            RaiseEvent(new ExtendedDictionaryBiDir<string, bool>(), fC);
        }

        #region Implementation

        private class TransactionImpl : ITransaction
        {

            public TransactionImpl(ITransaction tA, SimpleProperty2<T, R> prop)
            {
                // Writes into the owning property, so the counter is shared state rather than
                // per-wrapper.
                prop.m_TransactionCounter = 0;
                m_Transaction = tA;
                m_Property = prop;
            }

            #region ITransaction Members

            public void BeginTransaction(bool undoRequested)
            {
                lock (lockObject)
                {
                    // Only the outermost Begin starts the inner transaction and creates the change
                    // dictionaries; nested Begins just increase the depth.
                    if (m_Property.m_TransactionCounter == 0)
                    {
                        if (m_Transaction != null)
                        {
                            m_Transaction.BeginTransaction(undoRequested);
                        }
                        // Fresh dictionaries mean each outermost transaction reports only the keys
                        // written since it began.
                        m_Property.m_AdditionalInformationChanges = new ExtendedDictionaryBiDir<string, bool>();
                        m_Property.m_FunctionChanges = new ExtendedDictionaryBiDir<T, bool>();
                    }
                    m_Property.m_TransactionCounter++;
                }
            }

            public IUndo EndTransaction()
            {
                bool transactionEnded = false;
                IFunction<string, bool> aIC = null;
                IFunction<T, bool> fC = null;
                IUndo result = null;
                lock (lockObject)
                {
                    // Example: Begin, Begin, End gives 2 then 1, so nothing is raised; the next
                    // End reaches 0 and ends the transaction.
                    m_Property.m_TransactionCounter--;
                    transactionEnded = m_Property.m_TransactionCounter == 0;
                    if (transactionEnded)
                    {
                        aIC = m_Property.m_AdditionalInformationChanges;
                        // Clearing the fields inside the lock makes later writes raise immediately
                        // instead of adding to a set that has already been handed out.
                        m_Property.m_AdditionalInformationChanges = null;
                        fC = m_Property.m_FunctionChanges;
                        m_Property.m_FunctionChanges = null;
                    }
                }
                // The inner EndTransaction and the event run outside the lock, so listeners may
                // start a new transaction without waiting on it.
                if (transactionEnded)
                {
                    if (m_Transaction != null)
                    {
                        result = m_Transaction.EndTransaction();
                    }
                    // One event carries every key written during the whole nested transaction.
                    m_Property.RaiseEvent(aIC, fC);
                }
                return result;
            }

            public ITransactionInstance BeginReadTransaction()
            {
                throw new NotImplementedException();
            }

            public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
            {
                throw new NotImplementedException();
            }

            public void EndReadTransaction(ITransactionInstance tI)
            {
                throw new NotImplementedException();
            }

            public ITransactionInstance BeginWriteTransaction()
            {
                throw new NotImplementedException();
            }


            public bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
            {
                throw new NotImplementedException();
            }

            public void EndWriteTransaction(ITransactionInstance tI)
            {
                throw new NotImplementedException();
            }

            #endregion

            #region Implementation

            /// <summary>
            /// Object to take care of synchronization
            /// </summary>
            private readonly object lockObject = new object();

            /// <summary>
            /// Stores the decorated transaction
            /// </summary>
            private ITransaction m_Transaction;

            /// <summary>
            /// Stores the property to be controlled
            /// </summary>
            private SimpleProperty2<T, R> m_Property;
            #endregion
        }

        private class SetterFunctionImplementation : DecoratorFunction<Pair<T, R>, bool>
        {
            #region Implementation

            private SimpleProperty2<T, R> m_Property;

            #endregion

            public SetterFunctionImplementation(IFunction<Pair<T, R>, bool> f, SimpleProperty2<T, R> prop) : base(f)
            {
                m_Property = prop;
            }

            public override bool Apply(Pair<T, R> t)
            {
                // The decorated setter runs first; the key is recorded regardless of the bool it
                // returns.
                bool result = base.Apply(t);
                ExtendedDictionaryBiDir<T, bool> modifiedData = m_Property.m_FunctionChanges;
                // A non-null change set means a transaction is open, so the key is only marked,
                // and the lock guards against concurrent writers on the shared dictionary.
                if (modifiedData != null)
                {
                    lock (modifiedData)
                    {
                        modifiedData[t.First] = true;
                    }
                }
                else
                {
                    // No transaction is open, so the write is reported at once as a mapping change
                    // naming only this key.
                    modifiedData = new ExtendedDictionaryBiDir<T, bool>();
                    modifiedData[t.First] = true;
                    m_Property.RaiseMappingChanged(modifiedData);
                }
                return result;
            }

            public override IEnumerable<bool> Apply(IEnumerable<Pair<T, R>> eN)
            {
                IEnumerable<bool> result = base.Apply(eN);
                ExtendedDictionaryBiDir<T, bool> modifiedData = m_Property.m_FunctionChanges;
                if (modifiedData != null)
                {
                    lock (modifiedData)
                    {
                        // The key collection enumerates eN a second time after it has been passed
                        // to the decorated function.
                        foreach (Pair<T, R> pair in eN)
                        {
                            modifiedData[pair.First] = true;
                        }
                    }
                }
                else
                {
                    modifiedData = new ExtendedDictionaryBiDir<T, bool>();
                    foreach (Pair<T, R> pair in eN)
                    {
                        modifiedData[pair.First] = true;
                    }
                    // Outside a transaction the whole batch produces a single event listing every
                    // written key; duplicates collapse into one entry.
                    m_Property.RaiseMappingChanged(modifiedData);
                }
                return result;
            }
        }

        #region Implementation

        private int m_TransactionCounter;
        private ExtendedDictionaryBiDir<string, bool> m_AdditionalInformationChanges;
        private ExtendedDictionaryBiDir<T, bool> m_FunctionChanges;

        private Functor<string, object, bool> m_SetAdditionalInformationFunctor;

        private readonly object lockObject = new object();

        /// <summary>
        /// Installed as the public additional-information functor; it calls the caller's original
        /// functor, then records the name in the same two ways as the setter wrapper.
        /// </summary>
        private bool SetAdditionInformationImplementation(string name, object v)
        {
            // This runs only when a non-null functor was assigned, because otherwise this method
            // is never installed.
            bool result = m_SetAdditionalInformationFunctor(name, v);
            ExtendedDictionaryBiDir<string, bool> modifiedData = m_AdditionalInformationChanges;
            if (modifiedData != null)
            {
                lock (modifiedData)
                {
                    modifiedData[name] = true;
                }
            }
            else
            {
                modifiedData = new ExtendedDictionaryBiDir<string, bool>();
                modifiedData[name] = true;
                // Outside a transaction, each write raises an event naming just this one piece of
                // information.
                RaiseAdditionalInformationChanged(modifiedData);
            }
            return result;
        }

        #endregion

        #endregion
    }
}
