/*
 * Serves forest queries from a cache that answers at once with preliminary nodes and fills in the
 * real nodes from a wrapped forest in the background. TopNodes and Children store a CachedNodes
 * per request; each one schedules a lookup on the wrapped forest and, when the result differs,
 * swaps its value and reports back through CacheTopNodesCalculated or CacheChildrenCalculated.
 * Those reports collect under objLock until a timer fires, and TimerCallback then raises one
 * change event for the whole batch. Change events from the wrapped forest go the other way: the
 * handler drops the affected cache entries and re-raises narrowed arguments.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using System.Threading.Tasks;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	[ComVisible(false)]
  public partial class AsyncCacheForest<T> : BasicForest<T>
  {
    /// <summary>
    /// Statistics kept only by TimerCallback: the number of batches, the total of changed parents,
    /// and the smallest and largest batch. The minimum starts at int.MaxValue so the first batch
    /// sets it; batches of 3 and 5 parents give 2 calls, sum 8, min 3, max 5.
    /// </summary>
    private long timerCallbackCalls;
    private long timerCallbackChangedSetSum;
    private int timerCallbackChangedSetMax, timerCallbackChangedSetMin = int.MaxValue;
    private bool topNodesChanged;
    /// <summary>
    /// changedSet and eventTimer are created together and cleared together under objLock, so
    /// changedSet is non-null whenever a timer is pending.
    /// </summary>
    private Set<T> changedSet;
    private Timer eventTimer;
    private bool eventHandlerConnected;

    /// <summary>
    /// objLock guards the cache and the batch state; eventSyncObj only serializes the batched
    /// raises in TimerCallback, which run outside objLock.
    /// </summary>
    private readonly object objLock = new object();
    private readonly object eventSyncObj = new object();

    private IForest<T> cachedForest;
    private Functor<IEnumerable<T>> preliminaryTopNodesFunctor;
    private Functor<T, IEnumerable<T>> preliminaryChildrenFunctor;

    private IEqualityComparer<T> equalityComparer;

    private CachedNodes topNodes;
    private ExtendedDictionary<T, CachedNodes> children;

    private readonly VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eventHandler;

    /// <summary>
    /// Releases the state inside objLock, so a handler or timer callback that takes the lock sees
    /// either the full state or nulls; base.Dispose runs after the lock is released.
    /// </summary>
    public override void Dispose()
    {
      lock (this.objLock)
      {
        RemoveEvents();

        this.children?.Dispose();
        DisposableBase.ReplaceAndReferenceCount(ref this.equalityComparer, null);
        this.children = null;
        this.topNodes = null;
        DisposableBase.ReplaceAndReferenceCount(ref this.cachedForest, null);
        this.preliminaryChildrenFunctor = null;
        this.preliminaryTopNodesFunctor = null;
      }

      base.Dispose();
    }

    public long EventWaitTime { get; set; }

    private void Schedule(VoidFunctor f)
    {
      var scheduleFunctor = this.scheduleFunctor;
      if (scheduleFunctor != null)
        scheduleFunctor(f);
      else
        System.Threading.Tasks.Task.Run(f.ToAction()).ContinueWith(f.EndInvoke);
    }

    /// <summary>
    /// The getter installs a no-op on first use, so the event handler can call it without a null
    /// check. It receives each parent whose cached children are being dropped, together with the
    /// children last cached for it.
    /// </summary>
    public VoidFunctor<T, IEnumerable<T>> NotifyParentChildrenRemovedFunctor
    {
      get { return notifyParentChildrenRemovedFunctor ?? (notifyParentChildrenRemovedFunctor = (node, childrenOfNode) => { }); }
      set { this.notifyParentChildrenRemovedFunctor = value; }
    }

    private VoidFunctor<VoidFunctor> scheduleFunctor;
    private VoidFunctor<T, IEnumerable<T>> notifyParentChildrenRemovedFunctor;

    /// <summary>
    /// Assigns a function to defer expensive calculation (like sorting). If no schedule functor is assigned it 
    /// will be run on a thread pool task.
    /// </summary>
    public void SetScheduleFunctor(VoidFunctor<VoidFunctor> f)
    {
      scheduleFunctor = f;
    }

    /// <summary>
    /// Wraps each scheduled functor in a scheduler task at the given priority; the task's two
    /// arguments are ignored.
    /// </summary>
    public void SetScheduleFunctor(IScheduler scheduler, int priority)
    {
      SetScheduleFunctor(f => scheduler.SubmitTask(
        (a, b) => f(), priority));
    }

    /// <summary>
    /// The children dictionary and every change set use eC, so a node matches the same keys in
    /// lookups and in events.
    /// </summary>
    public AsyncCacheForest(IForest<T> cached, Functor<IEnumerable<T>> preliminaryTopNodesFunctor, Functor<T, IEnumerable<T>> preliminaryChildrenFunctor, IEqualityComparer<T> eC)
    {
      DisposableBase.ReplaceAndReferenceCount(ref this.equalityComparer, eC);
      this.children = new ExtendedDictionary<T, CachedNodes>(eC, null);

      DisposableBase.ReplaceAndReferenceCount(ref this.cachedForest, cached);
      this.preliminaryTopNodesFunctor = preliminaryTopNodesFunctor;
      this.preliminaryChildrenFunctor = preliminaryChildrenFunctor;

      // Used as the timer due time in milliseconds, so changes reported within 10 ms of the first
      // one share one event.
      this.EventWaitTime = 10L;

      // Handler for change events of the wrapped forest, run on the instance passed as weakThis.
      // It invalidates cache entries under objLock, then raises the resulting arguments after
      // leaving the lock.
      this.eventHandler = EventHandlerHelper.Create<IForest<T>, ForestChangedEventArgs<T>, AsyncCacheForest<T>>(
        delegate (IForest<T> forest, ForestChangedEventArgs<T> eventArgs, AsyncCacheForest<T> weakThis)
        {
          lock (weakThis.objLock)
          {
            // Null arguments mean anything may have changed, so the whole cache is dropped and the
            // null is passed on unchanged.
            if (eventArgs == null)
            {
              weakThis.topNodes = null;
              weakThis.children.Clear();
            }
            else
            {
              if (eventArgs.TopNodesChanged)
              {
                weakThis.topNodes = null;
              }

              var childrenChanged = eventArgs.ChildrenChanged;
              if (childrenChanged == null)
              {
                weakThis.children.Clear();
              }
              else
              {
                // clear the changed nodes, and form new event args
                ISet<T> changedSet = new HashSet<T>(weakThis.equalityComparer);
                // Only parents that are both cached and reported as changed are removed; ToArray
                // snapshots the keys because the loop removes from the dictionary.
                foreach (var n in weakThis.children.Keys.Where(childrenChanged.Apply).ToArray())
                {
                  var childrenOfN = weakThis.children.Apply(n);
                  weakThis.NotifyParentChildrenRemovedFunctor(n, childrenOfN.Value);

                  weakThis.children.Remove(n);
                  changedSet.Add(n);
                }

                // adopt the entries of the orginal function. The related functor will consider those nodes changed as well
                var simpleArgs = new SimpleForestChangedEventArgs<T>();

                // PreSet is copied into an array so the forwarded arguments no longer read from
                // the original function.
                var preSet = (childrenChanged.PreSet ?? System.Linq.Enumerable.Empty<T>()).ToArray();

                // The forwarded arguments report only the parents actually dropped from this
                // cache, and return them as related nodes when asked for removed ones.
                simpleArgs.SetChildrenChanged(
                  new SimpleFunction<T, bool>(changedSet.Contains) { PreSetFunctor = () => preSet, GetRelatedBackwardFunctor = removed => removed ? changedSet : System.Linq.Enumerable.Empty<T>() }
                  );
                simpleArgs.SetTopNodesChanged(eventArgs.TopNodesChanged);
                simpleArgs.SetMetaDataChanged(eventArgs.MetaDataChanged);

                eventArgs = simpleArgs;
              }
            }

            // RemoveEvents is called once nothing is cached; TopNodes and Children call
            // EnsureEvents again before they cache a new entry.
            if (weakThis.topNodes == null && weakThis.children.Count == 0)
            {
              weakThis.RemoveEvents();
            }
          }
          weakThis.RaiseEvent(eventArgs);
        }, this);
    }

    /// <summary>
    /// Called from a CachedNodes task when the real top nodes differ from the cached ones. The
    /// first report starts a timer and a fresh change set; later reports before it fires only set
    /// the flag and join the same batch.
    /// </summary>
    private void CacheTopNodesCalculated()
    {
      lock (this.objLock)
      {
        if (this.eventTimer == null)
        {
          // The timer is disposed in its first callback, so it fires once per batch.
          this.eventTimer = new Timer(this.TimerCallback, null, this.EventWaitTime, 1000000000);
          this.changedSet = new Set<T>(this.equalityComparer);
        }

        this.topNodesChanged = true;
      }
    }

    /// <summary>
    /// Like CacheTopNodesCalculated but records the parent; three parents finished within
    /// EventWaitTime of the first give one event with three entries.
    /// </summary>
    private void CacheChildrenCalculated(T t)
    {
      lock (this.objLock)
      {
        if (this.eventTimer == null)
        {
          this.eventTimer = new Timer(this.TimerCallback, null, this.EventWaitTime, 1000000000);
          this.changedSet = new Set<T>(this.equalityComparer);
        }

        this.changedSet.Add(t);
      }
    }

    /// <summary>
    /// Takes and resets the batch under objLock, so reports arriving afterwards start a new timer
    /// and set instead of being lost.
    /// </summary>
    private void TimerCallback(object state)
    {
      var batchArgs = new SimpleForestChangedEventArgs<T>();
      lock (this.objLock)
      {
        var timerToDismiss = this.eventTimer;
        this.eventTimer = null;
        timerToDismiss.Dispose();

        var changedNumber = (int)this.changedSet.Count;
        this.timerCallbackCalls++;
        this.timerCallbackChangedSetSum += changedNumber;
        this.timerCallbackChangedSetMin = Math.Min(this.timerCallbackChangedSetMin, changedNumber);
        this.timerCallbackChangedSetMax = Math.Max(this.timerCallbackChangedSetMax, changedNumber);

        batchArgs.SetChildrenChanged(this.changedSet);
        batchArgs.SetTopNodesChanged(this.topNodesChanged);
        this.changedSet = null;
        this.topNodesChanged = false;
      }

      // The event is raised outside objLock, so handlers can query this forest without blocking
      // cache updates.
      lock (this.eventSyncObj)
      {
        this.RaiseEvent(batchArgs);
      }
    }

    public override IEnumerable<T> TopNodes
    {
      get
      {
        lock (this.objLock)
        {
          var value = this.topNodes;
          if (value != null)
            return value.Value;

          this.EnsureEvents();

          // Returns the preliminary top nodes now; a scheduled task replaces them later with the
          // wrapped forest's top nodes.
          value = new CachedNodes(this, this.preliminaryTopNodesFunctor(), () => this.cachedForest.TopNodes);
          this.topNodes = value;
          return value.Value;
        }
      }
      set { throw new NotImplementedException(); }
    }

    private class CachedNodes
    {
      /// <summary>
      /// Both constructors store the preliminary value, then schedule a task that fetches the real
      /// value and reports only if it differs by object.Equals, which falls back to reference
      /// equality unless the sequence type overrides Equals.
      /// </summary>
      public CachedNodes(AsyncCacheForest<T> forest, IEnumerable<T> preliminaryTopNodes, Functor<IEnumerable<T>> topNodesFunctor)
      {
        this.Value = preliminaryTopNodes;
        VoidFunctor f = () =>
        {
          var tempTopNodes = topNodesFunctor();
          if (Equals(tempTopNodes, this.Value))
            return;
          this.Value = tempTopNodes;
          forest.CacheTopNodesCalculated();
        };
        forest.Schedule(f);
      }

      public CachedNodes(AsyncCacheForest<T> forest, T parent, IEnumerable<T> preliminaryChildren, Functor<T, IEnumerable<T>> childrenFunctor)
      {
        this.Value = preliminaryChildren;
        VoidFunctor f = () =>
        {
          var tempChildren = childrenFunctor(parent);
          if (Equals(tempChildren, this.Value))
            return;
          this.Value = tempChildren;
          forest.CacheChildrenCalculated(parent);
        };
        forest.Schedule(f);
      }

      public IEnumerable<T> Value { get; private set; }
    }

    /// <summary>
    /// Same pattern as TopNodes, per parent; a null lookup result counts as not cached.
    /// </summary>
    public override IEnumerable<T> Children(T t)
    {
      lock (this.objLock)
      {
        var value = this.children[t];
        if (value != null)
          return value.Value;

        this.EnsureEvents();

        // cachedForest.Children is bound here, so the scheduled task queries the forest held at
        // this moment.
        value = new CachedNodes(this, t, this.preliminaryChildrenFunctor(t), this.cachedForest.Children);
        this.children[t] = value;

        return value.Value;
      }
    }
  }
}
