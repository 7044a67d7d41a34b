/*
 * Wraps another forest with a cache that answers TopNodes and Children at once from the last known
 * values and refetches dirty entries in the background, so callers first get a preliminary,
 * possibly stale answer. A read of a dirty entry replaces it with a CachedNodes that keeps the old
 * value and schedules a fetch through Schedule. When that fetch returns a different value it
 * records the change, and a one-shot timer batches such changes into one Changed event. Change
 * events from the wrapped forest go through OnForestChanged, which marks entries dirty, drops
 * entries that stayed dirty, and forwards the event. StaleStateProperty reports which nodes may
 * still show outdated values; syncObj guards the cache and timer state, while eventSyncObj
 * serializes raising events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public sealed partial class AsyncCacheStalePreliminaryForest<TSource> : BasicForest<TSource>
    {
        /// <summary>
        /// Cached child lists keyed by parent using the comparer given to the constructor; an
        /// absent key behaves like a dirty empty entry.
        /// </summary>
        private readonly IDictionary<TSource, CachedNodes> children;
        private readonly IEqualityComparer<TSource> equalityComparer;
        private readonly IForest<TSource> forest;
        private readonly VoidFunctor<IForest<TSource>, ForestChangedEventArgs<TSource>> invalidateCacheHandler;
        private readonly SimpleProperty<TSource, bool> staleStateProperty;
        /// <summary>
        /// Parents whose fetched children changed since the pending timer was started; created
        /// together with the timer and set to null when it fires.
        /// </summary>
        private Set<TSource> changedSet;
        private readonly object eventSyncObj = new object();
        private readonly object syncObj = new object();
        /// <summary>
        /// One-shot timer, non-null only while a batch of fetched changes is waiting to be
        /// published.
        /// </summary>
        private Timer eventTimer;
        private bool invalidateCacheHandlerConnected;
        /// <summary>
        /// When null, Schedule falls back to the delegate's asynchronous BeginInvoke.
        /// </summary>
        private VoidFunctor<VoidFunctor> scheduleFunctor;
        /// <summary>
        /// Timer statistics: number of firings, and the sum, min and max of the changed-set size
        /// per firing; min starts at int.MaxValue so the first firing sets it.
        /// </summary>
        private long timerCallbackCalls;
        private int timerCallbackChangedSetMax;
        private long timerCallbackChangedSetSum;
        private int timerCallbackChangedSetMin = int.MaxValue;
        private CachedNodes topNodes;
        /// <summary>
        /// Set when a top-list fetch returned a new value in the current batch; cleared by
        /// TimerCallback.
        /// </summary>
        private bool topNodesChanged;

        public AsyncCacheStalePreliminaryForest(IForest<TSource> forest, IEqualityComparer<TSource> equalityComparer)
        {
            ReplaceAndReferenceCount(ref this.equalityComparer, equalityComparer);
            ReplaceAndReferenceCount(ref this.forest, forest);
            this.topNodes = new CachedNodes();
            this.children = new Dictionary<TSource, CachedNodes>(equalityComparer);
            // OnForestChanged is static and receives this instance as its third argument.
            this.invalidateCacheHandler = EventHandlerHelper.Create<IForest<TSource>, ForestChangedEventArgs<TSource>, AsyncCacheStalePreliminaryForest<TSource>>(OnForestChanged, this);
            // Milliseconds the timer waits after the first fetched change before publishing, so
            // changes that arrive within 10 ms share one event.
            this.EventWaitTime = 10;
            this.staleStateProperty = new SimpleProperty<TSource, bool>();
        }

        /// <summary>
        /// Answers whether a node's listed children or top-node membership may still be outdated;
        /// its getter function is replaced on each change, and listeners are notified through
        /// RaiseEvent(null).
        /// </summary>
        public IProperty<TSource, bool> StaleStateProperty
        {
            get
            {
                return this.staleStateProperty;
            }
        }

        public long EventWaitTime { get; set; }

        /// <summary>
        /// Returns the cached list without waiting for the wrapped forest. When it is dirty, the
        /// old value is returned and a refetch is started; the new entry is not dirty, so later
        /// reads reuse it until OnForestChanged marks it dirty. On the first read the initial entry
        /// is empty and dirty, so the result stays empty until the fetch completes and an event is
        /// raised.
        /// </summary>
        public override IEnumerable<TSource> TopNodes
        {
            get
            {
                lock (this.syncObj)
                {
                    CachedNodes current = this.topNodes;
                    IEnumerable<TSource> value = current.Value;
                    if (!current.IsDirty)
                    {
                        return value;
                    }
                    this.EnsureEvents();
                    this.topNodes = new CachedNodes(this, value, () => this.forest.TopNodes);
                    return this.topNodes.Value;
                }
            }
            // Assigning top nodes is not supported and throws.
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Runs f on the installed scheduling functor or, without one, asynchronously through the
        /// delegate's BeginInvoke with EndInvoke as the completion callback.
        /// </summary>
        private void Schedule(VoidFunctor f)
        {
            VoidFunctor<VoidFunctor> scheduleFunctor = this.scheduleFunctor;
            if (scheduleFunctor != null)
            {
                scheduleFunctor(f);
                return;
            }
            f.BeginInvoke(f.EndInvoke, null);
        }

        public void SetScheduleFunctor(VoidFunctor<VoidFunctor> f)
        {
            this.scheduleFunctor = f;
        }

        /// <summary>
        /// Submits each fetch to the scheduler as a task at the given priority; the task's own
        /// arguments are ignored.
        /// </summary>
        public void SetScheduleFunctor(IScheduler scheduler, int priority)
        {
            this.SetScheduleFunctor(delegate (VoidFunctor f)
            {
                ISchedulerServicePoint.SubmitTask(scheduler, new VoidFunctor<IScheduler, IScheduledTask>(delegate (IScheduler taskScheduler, IScheduledTask task)
                {
                    f();
                }), priority);
            });
        }

        /// <summary>
        /// Follows the same pattern as TopNodes, per parent. An uncached parent gets a dirty empty
        /// entry, so the first call for it returns an empty list and starts a fetch of the wrapped
        /// forest's children for that parent.
        /// </summary>
        public override IEnumerable<TSource> Children(TSource t)
        {
            IEnumerable<TSource> result;
            lock (this.syncObj)
            {
                CachedNodes cachedNodes;
                if (!this.children.TryGetValue(t, out cachedNodes))
                {
                    cachedNodes = new CachedNodes();
                }
                IEnumerable<TSource> value = cachedNodes.Value;
                if (!cachedNodes.IsDirty)
                {
                    result = value;
                }
                else
                {
                    this.EnsureEvents();
                    CachedNodes refetching = new CachedNodes(this, t, value, new Functor<TSource, IEnumerable<TSource>>(this.forest.Children));
                    // Stored before the fetch completes, so repeated calls while it runs reuse
                    // this entry instead of starting more fetches.
                    this.children[t] = refetching;
                    result = refetching.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Handles changes of the wrapped forest. Null args mean everything may have changed;
        /// otherwise TopNodesChanged and the ChildrenChanged predicate select what to invalidate.
        /// The stale nodes are captured as lookups over the current cached values, so later
        /// refetches do not alter them.
        /// </summary>
        private static void OnForestChanged(IForest<TSource> forest, ForestChangedEventArgs<TSource> args, AsyncCacheStalePreliminaryForest<TSource> self)
        {
            lock (self.syncObj)
            {
                if (args == null)
                {
                    self.topNodes.IsDirty = true;
                    // Snapshot of the old top nodes; they count as stale because the list holding
                    // them must be refetched.
                    ILookup<TSource, TSource> topNodesLookup = self.topNodes.Value.ToLookup((TSource a) => a, self.equalityComparer);
                    ILookup<TSource, TSource> parentsWithDirtyChildren = (from a in self.children.Keys
                                                                          select a).ToLookup((TSource a) => a, self.equalityComparer);
                    // Entries are only flagged, not removed, so the next read still returns the
                    // old value while it refetches.
                    foreach (KeyValuePair<TSource, CachedNodes> keyValuePair in self.children)
                    {
                        keyValuePair.Value.IsDirty = true;
                    }
                    self.staleStateProperty.GetterFunction = new SimpleFunction<TSource, bool>(delegate (TSource source)
                    {
                        return topNodesLookup.Contains(source) || parentsWithDirtyChildren.Contains(source);
                    });
                }
                else
                {
                    // Stays empty unless the top list changed, so the stale test then ignores top
                    // nodes.
                    ILookup<TSource, TSource> topNodes = System.Linq.Enumerable.Empty<TSource>().ToLookup((TSource a) => a);
                    if (args.TopNodesChanged)
                    {
                        self.topNodes.IsDirty = true;
                        topNodes = self.topNodes.Value.ToLookup((TSource a) => a, self.equalityComparer);
                    }
                    IFunction<TSource, bool> childrenChanged = args.ChildrenChanged;
                    if (childrenChanged == null)
                    {
                        // Taken before the removal below, so parents dropped there are still
                        // reported stale.
                        ILookup<TSource, TSource> parentsWithDirtyChildren = (from a in self.children.Keys
                                                                              select a).ToLookup((TSource a) => a, self.equalityComparer);
                        IList<TSource> keysToRemove = new List<TSource>();
                        // An entry that is already dirty has not been read since the previous
                        // invalidation, so it is dropped instead of kept. Example: parent A, read
                        // after the last change, is flagged; parent B, never read since then, is
                        // removed, and its next Children call starts from an empty dirty entry.
                        foreach (KeyValuePair<TSource, CachedNodes> keyValuePair in self.children)
                        {
                            if (!keyValuePair.Value.IsDirty)
                            {
                                keyValuePair.Value.IsDirty = true;
                            }
                            else
                            {
                                keysToRemove.Add(keyValuePair.Key);
                            }
                        }
                        foreach (TSource key in keysToRemove)
                        {
                            self.children.Remove(key);
                        }
                        self.staleStateProperty.GetterFunction = new SimpleFunction<TSource, bool>(delegate (TSource source)
                        {
                            return topNodes.Contains(source) || parentsWithDirtyChildren.Contains(source);
                        });
                    }
                    else
                    {
                        // Collects only cached parents that the predicate reports as changed;
                        // uncached parents do not appear in the forwarded event.
                        ISet<TSource> changedSet = new HashSet<TSource>(self.equalityComparer);
                        IList<TSource> keysToRemove = new List<TSource>();
                        foreach (KeyValuePair<TSource, CachedNodes> keyValuePair in self.children)
                        {
                            if (childrenChanged.Apply(keyValuePair.Key))
                            {
                                keyValuePair.Value.IsDirty = true;
                                changedSet.Add(keyValuePair.Key);
                            }
                            else if (keyValuePair.Value.IsDirty)
                            {
                                keysToRemove.Add(keyValuePair.Key);
                            }
                        }
                        foreach (TSource key in keysToRemove)
                        {
                            self.children.Remove(key);
                        }
                        self.staleStateProperty.GetterFunction = new SimpleFunction<TSource, bool>(delegate (TSource source)
                        {
                            return topNodes.Contains(source) || changedSet.Contains(source);
                        });
                        // The forwarded event replaces the incoming predicate with membership in
                        // changedSet and keeps the original top-node and metadata flags.
                        SimpleForestChangedEventArgs<TSource> changedArgs = new SimpleForestChangedEventArgs<TSource>();
                        // Materialized now, so the forwarded PreSet returns a fixed array.
                        TSource[] preSet = (childrenChanged.PreSet ?? System.Linq.Enumerable.Empty<TSource>()).ToArray<TSource>();
                        changedArgs.SetChildrenChanged(new SimpleFunction<TSource, bool>(changedSet.Contains)
                        {
                            PreSetFunctor = () => preSet,
                            GetRelatedBackwardFunctor = delegate (bool removed)
                            {
                                // With removed true the related nodes are exactly changedSet;
                                // otherwise there are none.
                                if (!removed)
                                {
                                    return System.Linq.Enumerable.Empty<TSource>();
                                }
                                return changedSet;
                            }
                        });
                        changedArgs.SetTopNodesChanged(args.TopNodesChanged);
                        changedArgs.SetMetaDataChanged(args.MetaDataChanged);
                        args = changedArgs;
                    }
                }
                // Once the top list and every cached child entry are dirty, RemoveEvents is
                // called. With no cached children only the top list decides, since All is true on
                // an empty collection. A later dirty read calls EnsureEvents again.
                if (self.topNodes.IsDirty && self.children.Values.All((CachedNodes a) => a.IsDirty))
                {
                    self.RemoveEvents();
                }
            }
            // Events are raised after syncObj is released, so handlers may call TopNodes or
            // Children; eventSyncObj keeps this raise and the one in TimerCallback from
            // interleaving.
            lock (self.eventSyncObj)
            {
                self.staleStateProperty.RaiseEvent(null);
                self.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Called from a finished top-list fetch whose value changed; starts the batch timer if
        /// none is pending and flags the top list as changed.
        /// </summary>
        private void CacheTopNodesCalculated()
        {
            lock (this.syncObj)
            {
                if (this.eventTimer == null)
                {
                    // A period of Timeout.Infinite makes the timer fire once, after EventWaitTime.
                    this.eventTimer = new Timer(TimerCallback, null, this.EventWaitTime, Timeout.Infinite);
                    // A new set is created for each batch, so the set handed to the event in
                    // TimerCallback is not changed by later fetches.
                    this.changedSet = new Set<TSource>(this.equalityComparer);
                }
                this.topNodesChanged = true;
            }
        }

        /// <summary>
        /// Works like CacheTopNodesCalculated but records the parent whose children changed;
        /// duplicates within one batch collapse in the set.
        /// </summary>
        private void CacheChildrenCalculated(TSource t)
        {
            lock (this.syncObj)
            {
                if (this.eventTimer == null)
                {
                    this.eventTimer = new Timer(TimerCallback, null, this.EventWaitTime, Timeout.Infinite);
                    this.changedSet = new Set<TSource>(this.equalityComparer);
                }
                this.changedSet.Add(t);
            }
        }

        /// <summary>
        /// Runs on a timer thread once per batch. It publishes the collected changes as one event
        /// and narrows the stale test.
        /// </summary>
        private void TimerCallback(object state)
        {
            SimpleForestChangedEventArgs<TSource> simpleForestChangedEventArgs = new SimpleForestChangedEventArgs<TSource>();
            lock (this.syncObj)
            {
                Timer timer = this.eventTimer;
                // Cleared under the lock, so the next fetched change starts a new timer and a new
                // batch.
                this.eventTimer = null;
                timer.Dispose();
                int count = (int)this.changedSet.Count;
                this.timerCallbackCalls += 1L;
                this.timerCallbackChangedSetSum += count;
                this.timerCallbackChangedSetMin = Math.Min(this.timerCallbackChangedSetMin, count);
                this.timerCallbackChangedSetMax = Math.Max(this.timerCallbackChangedSetMax, count);
                // The event's children predicate is this batch's set itself.
                simpleForestChangedEventArgs.SetChildrenChanged(this.changedSet);
                simpleForestChangedEventArgs.SetTopNodesChanged(this.topNodesChanged);
                ILookup<TSource, TSource> currentTopNodes = System.Linq.Enumerable.Empty<TSource>().ToLookup((TSource a) => a);
                ILookup<TSource, TSource> currentParents = System.Linq.Enumerable.Empty<TSource>().ToLookup((TSource a) => a);
                // The new stale test keeps a node stale only if it was stale before and was not
                // refreshed in this burst. A parent refetched now, or the top list if it was
                // refetched, stops being reported as stale. Before the first change nothing is
                // stale.
                IFunction<TSource, bool> previouslyDirty = this.staleStateProperty.GetterFunction;
                // Nodes in the freshly fetched top list count as refreshed.
                if (this.topNodesChanged)
                {
                    currentTopNodes = this.topNodes.Value.ToLookup((TSource a) => a, this.equalityComparer);
                }
                if (this.changedSet != null)
                {
                    currentParents = this.changedSet.ToLookup((TSource a) => a, this.equalityComparer);
                }
                this.staleStateProperty.GetterFunction = new SimpleFunction<TSource, bool>(delegate (TSource source)
                {
                    return previouslyDirty != null && previouslyDirty.Apply(source) && (!currentTopNodes.Contains(source) && !currentParents.Contains(source));
                });
                // The set now belongs to the raised event; the next batch creates its own.
                this.changedSet = null;
                this.topNodesChanged = false;
            }
            lock (this.eventSyncObj)
            {
                this.staleStateProperty.RaiseEvent(null);
                this.RaiseEvent(simpleForestChangedEventArgs);
            }
        }

        /// <summary>
        /// One cached list with its dirty flag. The fetching constructors keep the old value as
        /// preliminary and schedule a fetch; the parameterless one is an empty dirty placeholder
        /// that forces a fetch on first read.
        /// </summary>
        private sealed class CachedNodes
        {
            internal CachedNodes(AsyncCacheStalePreliminaryForest<TSource> forest, IEnumerable<TSource> state, Functor<IEnumerable<TSource>> topNodesFunctor)
            {
                this.Value = state;
                VoidFunctor f = delegate ()
                {
                    IEnumerable<TSource> arg = topNodesFunctor();
                    // An equal result (per object.Equals) leaves the value as it is and records
                    // nothing, so only changed values reach the batch timer.
                    if (object.Equals(arg, this.Value))
                    {
                        return;
                    }
                    this.Value = arg;
                    forest.CacheTopNodesCalculated();
                };
                forest.Schedule(f);
            }

            internal CachedNodes(AsyncCacheStalePreliminaryForest<TSource> forest, TSource parent, IEnumerable<TSource> state, Functor<TSource, IEnumerable<TSource>> childrenFunctor)
            {
                this.Value = state;
                VoidFunctor f = delegate ()
                {
                    // Fetches from the wrapped forest the children of the parent captured at
                    // construction.
                    IEnumerable<TSource> arg = childrenFunctor(parent);
                    if (object.Equals(arg, this.Value))
                    {
                        return;
                    }
                    this.Value = arg;
                    forest.CacheChildrenCalculated(parent);
                };
                forest.Schedule(f);
            }

            internal CachedNodes()
            {
                this.Value = System.Linq.Enumerable.Empty<TSource>();
                this.IsDirty = true;
            }

            internal IEnumerable<TSource> Value { get; private set; }
            /// <summary>
            /// Set to true only by OnForestChanged and the parameterless constructor; fetching
            /// entries start out not dirty.
            /// </summary>
            internal bool IsDirty { get; set; }
        }
    }
}
