/*
 * Implements reads and writes entirely through optional public functor fields, so behaviour is set
 * by assigning delegates instead of subclassing. Each untimed begin uses its wait functor if one
 * is set, otherwise it calls the timed begin with Infinity. Each timed begin reports failure by
 * catching any exception from its functor. With no functors at all, as in NoOPTransaction, every
 * read or write begin succeeds with a null instance and every end does nothing, while
 * BeginTransaction and EndTransaction throw.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public class SimpleTransaction : ITransaction
    {
        /// <summary>
        /// The wait limit of the untimed begin methods: one day, not an infinite wait.
        /// </summary>
        public static readonly TimeSpan Infinity = new TimeSpan(1, 0, 0, 0, 0);

        /// <summary>
        /// Each field is optional; null selects the default path in the matching method. The fields
        /// are public and can be reassigned at any time.
        /// </summary>
        public Functor<ITransaction, ITransactionInstance> BeginReadTransactionWaitFunctor;
        public Functor<ITransaction, TimeSpan, ITransactionInstance> BeginReadTransactionFunctor;
        public VoidFunctor<ITransaction, ITransactionInstance> EndReadTransactionFunctor;


        public Functor<ITransaction, ITransactionInstance> BeginWriteTransactionWaitFunctor;
        public Functor<ITransaction, TimeSpan, ITransactionInstance> BeginWriteTransactionFunctor;
        public VoidFunctor<ITransaction, ITransactionInstance> EndWriteTransactionFunctor;


        /// <summary>
        /// Shared instance with no functors set; it is typed as ITransaction, so its functor fields
        /// cannot be reached without a cast.
        /// </summary>
        public static readonly ITransaction NoOPTransaction = new SimpleTransaction();

        public void BeginTransaction(bool undoRequested)
        {
            throw new NotImplementedException();
        }

        public IUndo EndTransaction()
        {
            throw new NotImplementedException();
        }

        public ITransactionInstance BeginReadTransaction()
        {
            // Copying the field to a local before the null check means a concurrent reset to null
            // cannot cause a NullReferenceException between the check and the call.
            var beginReadTransactionWaitFunctor = BeginReadTransactionWaitFunctor;
            if (beginReadTransactionWaitFunctor != null)
                return beginReadTransactionWaitFunctor(this);

            // Falls back to the timed overload with a one-day limit and turns a false result into
            // an exception; with no timed functor that overload returns true, so null is returned
            // here.
            ITransactionInstance res;
            if (!BeginReadTransaction(Infinity, out res))
                throw new Exception("Read transaction could not begin");
            return res;
        }

        public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            var beginReadTransactionFunctor = BeginReadTransactionFunctor;
            if (beginReadTransactionFunctor != null) {
                // Any exception thrown by the functor is swallowed and turned into false with a
                // null instance.
                try {
                    tI = beginReadTransactionFunctor(this, tS);
                    return true;
                } catch {
                    tI = null;
                    return false;
                }
            } else {
                // Without a functor, beginning always succeeds and yields a null instance.
                tI = null;
                return true;
            }
        }

        /// <summary>
        /// Does nothing without a functor; the instance passed in may be null when the begin had no
        /// functor.
        /// </summary>
        public void EndReadTransaction(ITransactionInstance tI)
        {
            var endReadTransactionFunctor = EndReadTransactionFunctor;
            if (endReadTransactionFunctor != null)
                endReadTransactionFunctor(this, tI);
        }

        /// <summary>
        /// Mirrors the read path: the wait functor first, then the timed overload with Infinity,
        /// throwing if that reports false.
        /// </summary>
        public ITransactionInstance BeginWriteTransaction()
        {
            var beginWriteTransactionWaitFunctor = BeginWriteTransactionWaitFunctor;
            if (beginWriteTransactionWaitFunctor != null)
                return beginWriteTransactionWaitFunctor(this);

            ITransactionInstance res;
            if (!BeginWriteTransaction(Infinity, out res))
                throw new Exception("Write transaction could not begin");
            return res;
        }

        public bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            var beginWriteTransactionFunctor = BeginWriteTransactionFunctor;
            if (beginWriteTransactionFunctor != null) {
                try {
                    tI = beginWriteTransactionFunctor(this, tS);
                    return true;
                } catch {
                    tI = null;
                    return false;
                }
            } else {
                tI = null;
                return true;
            }
        }

        public void EndWriteTransaction(ITransactionInstance tI)
        {
            var endWriteTransactionFunctor = EndWriteTransactionFunctor;
            if (endWriteTransactionFunctor != null) {
                endWriteTransactionFunctor(this, tI);
            }
        }
    }
}
