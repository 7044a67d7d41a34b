/*
 * Presents one of several candidate read sets as its own contents: Count, enumeration and IsIn
 * forward to the current set, and give 0, an empty enumerator or false when there is none.
 * RemoveAndAdd replaces the candidates and installs connect functors that subscribe Listener to
 * every candidate. Once connected, a change in the current set is forwarded as Changed, and a
 * change in another candidate that is then non-empty makes that candidate current. Switching
 * raises CurrentReadSetChanged with the old and new set, then Changed with null arguments. Read
 * transactions are delegated to the current set when it implements ITransaction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    [ComVisible(false)]
    public class OneOfReadSet<T> : BasicReadSet<T>, ITransaction
    {
        /// <summary>
        /// Null until Listener or the setter picks a set; adding candidates alone does not choose
        /// one.
        /// </summary>
        IReadSet<T> currentReadSet;
        Set<IReadSet<T>> readSets;

        /// <summary>
        /// Only the sender is tested, so a candidate that is still empty after its change leaves
        /// the current set as it is.
        /// </summary>
        void Listener(IReadSet<T> sender, ReadSetChangedEventArgs<T> eA)
        {
            if (sender == currentReadSet) //Forward events of the read set currently in use.
                RaiseEvent(eA);
            else //if not empty make it the new current read set, and generate necessary events.
                if (!sender.IsEmpty)
                    CurrentReadSet = sender;
        }

        #region Events (ensure const-correctness for callers)

        public EventWrapper<object, GenericEventArgs> CurrentReadSetChangedWrapper;

        /// <summary>
        ///   An event that is called when the read set
        ///   changes.
        /// </summary>
        public event VoidFunctor<object, GenericEventArgs>
          CurrentReadSetChanged
        {
            add
            {
                CurrentReadSetChangedWrapper.Event += value;
            }

            remove
            {
                CurrentReadSetChangedWrapper.Event -= value;
            }
        }

        public void RaiseCurrentReadSetChangedEvent(GenericEventArgs e)
        {
            CurrentReadSetChangedWrapper.RaiseEvent(this, e);
        }

        #endregion

        public IReadSet<T> CurrentReadSet
        {
            get { return currentReadSet; }
            set
            {
                // Assigning the set that is already current raises no events.
                if (currentReadSet == value)
                    return;
                GenericEventArgs eA = new GenericEventArgs();
                // The old value is stored before the field changes, so handlers can read both sets
                // from the arguments.
                eA.SetValue("OldReadSet", currentReadSet);
                currentReadSet = value;
                eA.SetValue("NewReadSet", currentReadSet);

                RaiseCurrentReadSetChangedEvent(eA);
                RaiseEvent(null);
            }
        }

        public void RemoveAndAdd(IEnumerable<IReadSet<T>> removes, IEnumerable<IReadSet<T>> adds)
        {
            // Locking on the candidate container serializes concurrent RemoveAndAdd calls; the
            // other members do not take this lock.
            lock (readSets)
            {
                ChangedWrapper.ClearConnectionFunctors();
                if (removes != null)
                    readSets.Remove(removes);
                if (adds != null)
                    readSets.Add(adds);
                // The functors enumerate readSets at the time they run, so they act on the
                // candidates present at connect or unconnect time.
                ChangedWrapper.SetConnectFunctors((o) =>
                  { foreach (IReadSet<T> sth in readSets) { sth.Changed += Listener; } },
                  (o) =>
                  { foreach (IReadSet<T> sth in readSets) { sth.Changed -= Listener; } });

                //If the current readset changed, set it to null, and raise event appropriate.
                if (currentReadSet != null && !readSets.IsIn(currentReadSet))
                {
                    // A current set that is no longer a candidate is dropped, and the setter
                    // raises CurrentReadSetChanged and Changed for it.
                    CurrentReadSet = null;
                    RaiseEvent(null);
                }
            }
        }

        #region Constructors
        public OneOfReadSet()
            : base()
        {
            readSets = new Set<IReadSet<T>>();
        }
        #endregion



        #region IReadSet members

        public override long Count
        {
            get 
            {
                if (currentReadSet == null)
                    return 0;
                return currentReadSet.Count;
            }
        }

        #endregion

        #region IEnumerable members

        public override IEnumerator<T> GetEnumerator()
        {
            if (currentReadSet == null)
                return new EmptyEnumerator<T>();
            return currentReadSet.GetEnumerator();
        }

        #endregion

        #region IFunction Members

        public override bool IsIn(T t)
        {
            if (currentReadSet == null)
                return false;
            return currentReadSet.IsIn(t);
        }

        #endregion

        #region Disposable members

        public override void Dispose()
        {
            base.Dispose();

            // Only the reference to the current set is cleared; that set is not disposed, unlike
            // the candidate container.
            currentReadSet = null;

            if (readSets != null)
            {
                readSets.Dispose();
                readSets = null;
            }
        }

        #endregion

        #region ITransaction
        public void BeginTransaction(bool undoRequested)
        {
            throw new NotImplementedException();
        }

        public IUndo EndTransaction()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pairs the transaction chosen at begin time with its inner instance, so the end call goes
        /// to that set even if the current set changed in between.
        /// </summary>
        class TransactionInstance : ITransactionInstance
        {
            public ITransaction transaction;
            public ITransactionInstance transactionInstance;
        }

        public ITransactionInstance BeginReadTransaction()
        {
            //create the instance
            ITransaction transaction = currentReadSet as ITransaction;
            // Null when the current set has no transactions; EndReadTransaction then has nothing
            // to end.
            if (transaction == null)
                return null;
            return new TransactionInstance { transaction = transaction, transactionInstance = transaction.BeginReadTransaction() };
        }

        public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            ITransaction transaction = currentReadSet as ITransaction;
            if (transaction == null)
            {
                tI = null;
                // With no transactional current set this reports success and returns a null
                // instance, which EndReadTransaction accepts and ignores.
                return true;
            }
            TransactionInstance instance = new TransactionInstance();
            instance.transaction = transaction;
            ITransactionInstance innerInstance;
            // The inner result is returned as it is, and the wrapper is handed out even when the
            // attempt failed.
            bool success = transaction.BeginReadTransaction(tS, out innerInstance);
            instance.transactionInstance = innerInstance;
            tI = instance;
            return success;
        }

        public void EndReadTransaction(ITransactionInstance tI)
        {
            // The cast throws InvalidCastException for an instance not made by this class, while a
            // null instance casts to null and returns early.
            TransactionInstance transactionInstance = (TransactionInstance)tI;
            if (transactionInstance == null || transactionInstance.transaction == null)
                return;
            transactionInstance.transaction.EndReadTransaction(transactionInstance.transactionInstance);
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



    }
}
