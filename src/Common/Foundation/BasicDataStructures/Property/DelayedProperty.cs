using System;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// DelayedProperty delays all calls by decorating them by a delayed function.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    [ComVisibleAttribute(false)]
    public class DelayedProperty<T, R> : DecoratorProperty<T, R>
    {
        #region Statistics
        /// <summary>
        /// Static counters are shared by all instances of the same T and R, are not synchronized,
        /// and can lose counts when several threads call them.
        /// </summary>
        private static long m_NumCallDelaysAll = 0;
        private long m_NumCallDelays = 0;
        #endregion
        #region Statistics
        private static long m_NumDataDelaysAll = 0;
        private long m_NumDataDelays = 0;
        #endregion

        private bool m_DelayFunctions;
        private TimeSpan m_CallDelay;
        private Functor<Object, TimeSpan> m_DataDelayFunctor;

        /// <summary>
        /// Delays the call by waiting (sleeping). Furthermore collects some statistics.
        /// </summary>
        private void WaitCallDelay()
        {
            // Both counters are raised before sleeping, so each counted call matches one wait.
            m_NumCallDelaysAll++;
            m_NumCallDelays++;
            // The delay is copied into a local so the sleep uses one consistent value even if
            // CallDelay changes meanwhile.
            TimeSpan tS = m_CallDelay;
            System.Threading.Thread.Sleep(tS);
        }

        private void WaitDataDelay(Object obj)
        {
            // The counters are raised even when no data delay functor is set and no wait happens.
            m_NumDataDelaysAll++;
            m_NumDataDelays++;
            // The functor is copied into a local so that setting it to null on another thread
            // cannot cause a null call after the check.
            Functor<Object, TimeSpan> dataDelayFunctor = m_DataDelayFunctor;
            if (dataDelayFunctor == null)
                return;
            // The functor picks the wait per value; a negative TimeSpan other than -1 ms makes
            // Thread.Sleep throw.
            TimeSpan tS = dataDelayFunctor(obj);
            System.Threading.Thread.Sleep(tS);
        }

        /// <summary>
        /// If DelayFunctions is set the passed functions are encapsulated into a DelayedFunction and returned, otherwise they are simply returned.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="f"></param>
        /// <returns></returns>
        private IFunction<T1, T2> PrepareFunction<T1, T2>(IFunction<T1, T2> f)
        {
            // A null function stays null instead of being wrapped.
            if (DelayFunctions == false || f == null)
                return f;
            // The delay settings are copied into each function when it is created, so later
            // changes here do not reach functions already handed out.
            return new DelayedFunction<T1, T2>(f)
            {
                CallDelay = this. CallDelay,
                DataDelayFunctor = this.DataDelayFunctor
            };
        }

        #region PublicMembers

        /// <summary>
        /// The total number of CallDelays called. (With respect to all properties).
        /// </summary>
        static public long NumCallDelaysAll
        { get { return m_NumCallDelaysAll; } }

        /// <summary>
        /// Resets the total number of CallDelays called
        /// <see cref="PropertyImpl.DelayedProperty.NumCallDelaysAll"/>
        /// </summary>
        static public void ResetNumCallDelaysAll()
        { m_NumCallDelaysAll = 0; }


        /// <summary>
        /// The number of CallDelays called by this instance.
        /// </summary>
        public long NumCallDelays
        { get { return m_NumCallDelays; } }



        /// <summary>
        /// Resets the number of CallDelays called.
        /// <see cref="PropertyImpl.DelayedProperty.NumCallDelays"/>
        /// </summary>
        public void ResetNumCallDelays()
        { m_NumCallDelays = 0; }

        /// <summary>
        /// Flag if functions should be delayed. (With respect to only this instance).
        /// </summary>
        public bool DelayFunctions
        {
            get { return m_DelayFunctions; }
            set { m_DelayFunctions = value; }
        }

        /// <summary>
        /// The time elapsed between two calls. (With respect to only this instances).
        /// </summary>
        public TimeSpan CallDelay
        {
            get { return m_CallDelay; }
            set { m_CallDelay = value; }
        }

        /// <summary>
        /// The functor that determines the additional time one has to wait before the underlying function f of v(..., f) returns.
        /// </summary>
        public Functor<Object, TimeSpan> DataDelayFunctor
        {
            get { return m_DataDelayFunctor; }
            set { m_DataDelayFunctor = value; }
        }
        #endregion

        /// <summary>
        /// In addition to the PropertyBase the constructor sets the ChangedWrapper to delayed event handling, because all function calls are expected to be delayed.
        /// </summary>
        /// <param name="prop">The orginal property to decorate.</param>
        public DelayedProperty(IProperty<T, R> prop)
            : base(prop)
        {
            // Delaying is on by default; turn it off to delay only the property calls, not the
            // returned functions.
            DelayFunctions = true;
            // Connecting and disconnecting a change handler also waits the call delay, as every
            // other access does.
            ChangedWrapper.ConnectFunctor = delegate { WaitCallDelay(); };
            ChangedWrapper.UnConnectFunctor = delegate { WaitCallDelay(); };
        }


        #region Property
        public override object AdditionalInformation(string name)
        {
            WaitCallDelay();
            return base.AdditionalInformation(name);
        }
        public override bool SetAdditionalInformation(string name, object v)
        {
            WaitCallDelay();
            return base.SetAdditionalInformation(name, v);
        }
        public override IFunction<Pair<T, string>, Object> IndividualAdditionalInformationFunction
        {
            get
            {
                // Each getter waits once for the call itself, and the returned function may wait
                // again on every use.
                WaitCallDelay();
                IFunction<Pair<T, string>, Object> f = base.IndividualAdditionalInformationFunction;

                return PrepareFunction(f);
            }
        }
        public override IFunction<Pair<Pair<T, string>, Object>, bool> IndividualAdditionalInformationSetterFunction
        {
            get
            {
                WaitCallDelay();
                IFunction<Pair<Pair<T, string>, Object>, bool> f = base.IndividualAdditionalInformationSetterFunction;
                return PrepareFunction(f);
            }
        }
        public override IFunction<T, IType> ValueTypeFunction
        {
            get
            {
                WaitCallDelay();
                IFunction<T, IType> f = base.ValueTypeFunction;

                return PrepareFunction(f);
            }
        }
        public override IFunction<T, R> GetterFunction
        {
            get
            {
                WaitCallDelay();
                return PrepareFunction(base.GetterFunction);
            }
        }
        public override IFunction<Pair<T, R>, bool> SetterFunction
        {
            get
            {
                WaitCallDelay();
                return PrepareFunction(base.SetterFunction);
            }
        }
        public override IFunction<T, Bool3> SettableFunction
        {
            get
            {
                WaitCallDelay();
                return PrepareFunction(base.SettableFunction);

            }
        }
        public override IFunction<T, string> StringGetterFunction
        {
            get
            {
                WaitCallDelay();
                return PrepareFunction(base.StringGetterFunction);
            }
        }
        public override IFunction<Pair<T, string>, bool> StringSetterFunction
        {
            get
            {
                WaitCallDelay();
                return PrepareFunction(base.StringSetterFunction);
            }
        }

        /// <summary>
        /// Raising an event also waits, so listeners are notified only after the call delay.
        /// </summary>
        public override void RaiseEvent(object sender, PropertyChangedEventArgs<T, R> eA)
        {
            WaitCallDelay();
            base.RaiseEvent(sender, eA);
        }
        #endregion

        #region ITransaction
        /// <summary>
        /// Only the undo transaction calls are delayed; the read and write transaction calls are
        /// inherited without a wait.
        /// </summary>
        public override void BeginTransaction(bool undoRequested)
        {
            WaitCallDelay();
            base.BeginTransaction(undoRequested);
        }
        public override IUndo EndTransaction()
        {
            WaitCallDelay();
            return base.EndTransaction();
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
