using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Provides the property interface for caching from a value producing IFunction;
    /// Further specifies the behavior for the cached IProperty,
    /// as it is the semantic that the value is to be obtained by the cached IFunction.
    /// </summary>
    /// <typeparam name="T">Type of the argument.</typeparam>
    /// <typeparam name="R">Result type.</typeparam>
    [ComVisible(false)]
    public partial class AsyncCacheProperty<T, R> : SimpleProperty<T, R>
    {
        /// <summary>
        /// Delay in milliseconds between the first value computed after a quiet period and the
        /// batched Changed event that reports it; it is read only when the batch timer is created.
        /// </summary>
        private long eventWaitTime = 10;

        public long EventWaitTime
        {
            get
            {
                return eventWaitTime;
            }
            set
            {
                eventWaitTime = value;
            }
        }
        /// <summary>
        /// Passed as the AdditionalInformationChanged set of batched events, so listeners see that
        /// no additional information changed, only values.
        /// </summary>
        private static Set<string> emptyStringSet = new Set<string>();
        private IProperty<T, R> cachedProperty;
        private IFunction<T, R> cachedFunction;
        private Functor<T, R> preliminaryFunctor;
        private IEqualityComparer<T> equalityComparer;
        private readonly object lockObject = new object();

        private ExtendedDictionary<T, CachedValue> valueCache;
        public long OutstandingResults
        {
            get
            {
                lock (valueCache)
                {
                    return outstandingResults;
                }
            }
            private set
            {
                outstandingResults = value;
            }
        }
        public long Calculations
        {
            get
            {
                lock (valueCache)
                {
                    return calculations;
                }
            }
            private set
            {
                calculations = value;
            }
        }
        private VoidFunctor<VoidFunctor> scheduleFunctor;

        private long outstandingResults = 0;
        private long calculations = 0;
        private Set<T> changedSet;
        private Timer eventTimer;
        private long timerCallbackCalls = 0;
        private long timerCallbackChangedSetSum = 0;
        private int timerCallbackChangedSetMin = int.MaxValue;
        private int timerCallbackChangedSetMax = 0;

        /// <summary>
        /// Without a schedule functor every cache miss starts its own thread-pool task.
        /// </summary>
        private void Schedule(VoidFunctor f)
        {
            var s = scheduleFunctor;
            if (s != null)
            {
                s(f);
            }
            else
            {
                System.Threading.Tasks.Task.Run(f.ToAction());
            }
        }
        /// <summary>
        /// Sets the scheduleFunctor. If it is set, the caches are scheduled with this functor.
        /// Otherwise, each cached value is scheduled by a separate thread from the thread pool.
        /// </summary>
        public void SetScheduleFunctor(VoidFunctor<VoidFunctor> scheduleFunctor)
        {
            this.scheduleFunctor = scheduleFunctor;
        }

        /// <summary>
        /// Sets the scheduleFunctor. If hold the same caches are shedules with the same scheduler.
        /// </summary>
        public void SetScheduleFunctor(IScheduler scheduler, int priority)
        {
            // Each scheduled computation becomes one task on the given scheduler with the same
            // priority, so several caches set up this way share that scheduler.
            VoidFunctor<VoidFunctor> schedule = (VoidFunctor f) =>
               {
                   VoidFunctor<IScheduler, IScheduledTask> task = (IScheduler a, IScheduledTask b) => { f(); };
                   scheduler.SubmitTask(task, priority);
               };
            SetScheduleFunctor(schedule);
        }

        /// <summary>
        /// Initializes a new instance of the AsyncCacheProperty class.
        /// </summary>
        /// <param name="cached">Cached property.</param>
        /// <param name="preliminaryFunctor">Preliminary functor.</param>
        /// <param name="eC">EqualityComparer for Key of the valueCache (dictionary).</param>
        public AsyncCacheProperty(IProperty<T, R> cached, Functor<T, R> preliminaryFunctor, IEqualityComparer<T> eC)
        {
            equalityComparer = eC;
            valueCache = new ExtendedDictionary<T, CachedValue>(eC,null,false,false);
            cachedProperty = cached;
            cachedFunction = cached.GetterFunction;
            this.preliminaryFunctor = preliminaryFunctor;
            AdditionalInformationFunctor = cachedProperty.AdditionalInformation;
            SetAdditionalInformationFunctor = cachedProperty.SetAdditionalInformation;
            IndividualAdditionalInformationFunction = cachedProperty.IndividualAdditionalInformationFunction;
            IndividualAdditionalInformationSetterFunction = cachedProperty.IndividualAdditionalInformationSetterFunction;
            // Reads go through Apply and the cache, while setters, settable checks and value types
            // are forwarded unchanged to the cached property.
            SetGetterFunction(Apply);
            SetterFunction = cached.SetterFunction;
            SettableFunction = cached.SettableFunction;
            ValueTypeFunction = cached.ValueTypeFunction;

            ChangedWrapper.ConnectFunctor = ConnectToEvents;
            ChangedWrapper.UnConnectFunctor = UnConnectFromEvents;
        }

        /// <summary>
        /// Event handler for the propertie's Changed-events.
        /// </summary>
        /// <param name="prop">Prop.</param>
        /// <param name="eA">Event Arguments.</param>
        private void PropertyEventHandler(object prop, PropertyChangedEventArgs<T, R> eA)
        {
            // AdditionalInformationChanged not empty?
            IEnumerable<string> relatedNames = null;
            IFunction<string, bool> sF;
            if (eA != null && (sF = eA.AdditionalInformationChanged) != null)
            {
                relatedNames = sF.GetRelatedBackward(true);
            }
            // A null list of related names counts as changed additional information, so such an
            // event is never dropped.
            bool additionalInformationChanged = relatedNames == null || relatedNames.HasAtLeastCountValues(1);
            if (!additionalInformationChanged)
            {
                // check for clear cache
                lock (valueCache)
                {
                    // Nothing cached and no additional-information change means no listener can
                    // hold a value from this cache, so the event is not forwarded.
                    if (valueCache.Count == 0)
                    {
                        // drop event since nothing is cached
                        return;
                    }
                }
            }

            PropertyChangedEventArgs<T, R> event2Raise = eA;
            IEnumerable<T> preSet = null;
            var cf = eA?.Changed;
            if (cf != null)
                preSet = cf.PreSet;

            if (preSet != null)
            {
                bool changed = false;
                Set<T> changedElements = new Set<T>(equalityComparer);
                lock (valueCache)
                {

                    foreach (var t in preSet)
                    {
                        if (valueCache.ContainsKey(t))
                        {
                            changed = true;
                            changedElements.Add(t); // Add the element that was in cache
                            valueCache.Remove(t);
                        }
                    }
                }
                // None of the changed keys were cached and no additional information changed, so
                // there is nothing to report.
                if (!changed && !additionalInformationChanged)
                {
                    return;
                }
                var scpca = new SimplePropertyChangedEventArgs<T, R>();
                SimplePropertyChangedEventArgs<T, R>.FillAdditionalInformationChanged(scpca, eA);
                SimplePropertyChangedEventArgs<T, R>.FillMetaDataChanged(scpca, eA);
                // Listeners are told only about keys that were actually cached; for example, a
                // base event for keys {a, b, c} when only b is cached is re-raised as {b}.
                scpca.SetChanged(changedElements);
                event2Raise = scpca;
            }
            else
            {
                lock (valueCache)
                {
                    valueCache.Clear();
                }
            }
            RaiseEvent(event2Raise);
        }

        /// <summary>
        /// Collects keys whose real value differs from the preliminary one and starts a one-shot
        /// timer, so many finished computations are reported as one event.
        /// </summary>
        private void CacheValueCalculated(T t)
        {
            // manage the changed-values from the cache
            lock (lockObject)
            {
                if (eventTimer == null)
                {
                    // The period is large enough that the timer fires effectively once;
                    // TimerCallback disposes it and clears the field so the next computed value
                    // starts a new batch.
                    eventTimer = new Timer(TimerCallback, null, EventWaitTime, 1000000000L);

                    changedSet = new Set<T>(equalityComparer);
                }
                changedSet.Add(t);
            }
        }

        private void TimerCallback(object state)
        {
            lock (lockObject)
            {
                // Clearing the timer and the set under the same lock as CacheValueCalculated means
                // each computed key falls either into this batch or into the next one.
                var timerToDispose = eventTimer;
                eventTimer = null;
                timerToDispose.Dispose();
                SimplePropertyChangedEventArgs<T, R> scpca = new SimplePropertyChangedEventArgs<T, R>();
                scpca.SetAdditionalInformationChanged(emptyStringSet);
                // The counters below keep call count, total, minimum and maximum batch size.
                int changedSetSize = (int)changedSet.Count;
                timerCallbackCalls++;
                timerCallbackChangedSetSum += changedSetSize;
                timerCallbackChangedSetMin = Math.Min(timerCallbackChangedSetMin, changedSetSize);
                timerCallbackChangedSetMax = Math.Max(timerCallbackChangedSetMax, changedSetSize);

                scpca.SetChanged(changedSet);
                changedSet = null;
                RaiseEvent(scpca);
            }
        }

        private class CachedValue
        {
            R value;
            public R Value
            {
                get
                {
                    return this.value;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="T:AsyncCacheProperty`2.CachedValue"/> class.
            /// The value setter-method
            /// </summary>
            /// <param name="aCP">A cp.</param>
            /// <param name="t">T.</param>
            /// <param name="preliminaryValue">The preliminary value.</param>
            /// <param name="f">The f.</param>
            public CachedValue(AsyncCacheProperty<T, R> aCP, T t, R preliminaryValue, Functor<T, R> f)
            {
                value = preliminaryValue;

                // Runs on the scheduler; the value is replaced and a change reported only when the
                // computed value differs from the preliminary one, so an unchanged result raises
                // no event.
                VoidFunctor v = () =>
                {
                    try
                    {
                        R newValue = f(t);
                        if (!Equals(newValue, value))
                        {
                            value = newValue;
                            aCP.CacheValueCalculated(t);
                        }
                    }
                    finally
                    {
                        // OutstandingResults is decremented even when the value did not change or f
                        // threw, so it counts computations still running and reaches zero once all
                        // have finished.
                        lock (aCP.valueCache)
                        {
                            aCP.OutstandingResults--;
                        }
                    }
                };
                aCP.Schedule(v);
            }
        }

        /// <summary>
        /// Applies the specified aT.
        /// </summary>
        /// <param name="t">T.</param>
        private R Apply(T t)
        {
            // A cache miss returns the preliminary value at once and schedules the real
            // computation; later reads return the cached value, which becomes the computed one
            // once it has finished.
            lock (valueCache)
            {
                var value = valueCache[t];
                if (value != null)
                {
                    return value.Value;
                }
                Calculations++;
                OutstandingResults++; // used to await all outstanding results
                value = new CachedValue(this, t, preliminaryFunctor(t), cachedFunction.Apply);
                // The entry is stored before the lock is released, so concurrent reads of the same
                // key reuse it and do not start a second computation.
                valueCache[t] = value; // valueCache[aT] == null usually indicates that there was no entry, but now this invokes the setter, only prevents false null
                return value.Value;
            }
        }
    }
}
