using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Scheduler
{
    /// <summary>
    /// A simple scheduler.
    /// It schedules the tasks to the resources based upon the passed resourceChooser function.
    /// The scheduler is thread-safe.
    /// 
    /// The set of available resources may change over time.
    /// The scheduler has an internal set of available tasks. If this underlying set changes on runtime, it will update
    ///   the resources in response.
    /// If the resources are exhausted completely at some point, it will stall (and thus continues to schedule tasks directly from its internal list of tasks) 
    ///   until any resource becomes available and starts to work on tasks.
    /// The tasks themselves have priorities that are not necessarily known during at SubmitTasks. Thus, the priorities are checked, after completing 
    ///   a running task, if another task has a higher priority. Thus, more urgent tasks will be executed before older ones.
    ///   
    /// To check whether all tasks are completed, you should keep track of the Tasks returned from SubmitTasks.
    /// 
    /// This scheduler will deadlock if
    ///    - the set of ressources gets empty (as when the chooseResource method always returns null).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleScheduler : SchedulerBase
    {
        /// <summary>
        /// The maximum number of parallel working threads runs that were achieved on any SimpleScheduler instance.
        /// </summary>
        static int s_MaxParallel;

        /// <summary>
        /// Lock object for synchronization.
        /// </summary>
        object lockObject;

        /// <summary>
        /// Set of available resources to schedule a task to.
        /// </summary>
        IReadSet<ISchedulerResource> availableResources;

        /// <summary>
        /// Whether we listen to the event of the set of availableResources.
        /// </summary>
        bool isRegisteredOnAvailableResourcesEvent;
        /// <summary>
        /// Functor that removes an available resource to when it works on a task and adds if 
        /// when it receives a correct task to work onto
        /// </summary>
        IChangeSet<ISchedulerResource> availableResourcesSetter;

        /// <summary>
        /// Get the maximum number of parallel threads reached on this scheduler instance.
        /// </summary>
        public int MaxParallel
        {
            get { return maxParallel; }
        }

        /// <summary>
        /// Get the number of tasks currently beeing processed.
        /// </summary>
        public int CurrentlyRunning
        {
            get { return currentParallel; }
        }

        /// <summary>
        /// Get the number of tasks this scheduler has already finished.
        /// </summary>
        public long FinishedTasks
        {
            get { return finishedTasks; }
        }

        /// <summary>
        /// Get tresource for the scheduled task.
        /// Resources compete for tasks, therefore, we need a decision function here which resource shall work at the given task.
        /// </summary>
        Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser;

        /// <summary>
        /// The max number of tasks that were beeing processed in parallel on any instance of the scheduler.
        /// </summary>
        public static int MaxParallelOnScheduler
        {
            get { return s_MaxParallel; }
        }

        /// <summary>
        /// The number of threads currently running.
        /// </summary>
        int currentParallel;

        /// <summary>
        /// The max number of threads that were run in parallel on this scheduler.
        /// </summary>
        int maxParallel;

        /// <summary>
        /// The number of completed tasks.
        /// </summary>
        long finishedTasks;

        /// <summary>
        /// Takes the next task from the internal queue, if there is one.
        /// </summary>
        FunctorO<TaskDescription, bool> hasTaskFunctor;

        /// <summary>
        /// Puts a task into the internal queue.
        /// </summary>
        VoidFunctor<TaskDescription> addTaskFunctor;

        /// <summary>
        /// What is the order policy of the internal task queue.
        /// </summary>
        public enum NextTaskPolicies
        {
            /// <summary>
            /// Stack-like behavior, lifo.
            /// </summary>
            LastInFirstOut,
            /// <summary>
            /// Queue-like behavior, fifo.
            /// </summary>
            FirstInFirstOut,
            /// <summary>
            /// The first task to be completed has the highest priority.
            /// </summary>
            HighestPriority
        }

        /// <summary>
        /// true maps to LastInFirstOut and false to FirstInFirstOut; the bool overloads can never
        /// select HighestPriority.
        /// </summary>
        static NextTaskPolicies FromLifo(bool lifo) { return (lifo ? NextTaskPolicies.LastInFirstOut : NextTaskPolicies.FirstInFirstOut); }

        /// <summary>
        /// Initialize the scheduler.
        /// </summary>
        /// <param name="lifo">Whether the scheduler shall work in a stack-like fashion. Otherwise it
        /// works in a queue-like fashion.</param>
        public void Init(bool lifo, IReadSet<ISchedulerResource> availableResources,
               IChangeSet<ISchedulerResource> availableResourcesSetter,
               Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser)
        {
            Init (FromLifo(lifo), availableResources, availableResourcesSetter, resourceChooser);
        }

        public void Init(NextTaskPolicies nextTaskPolicy, IReadSet<ISchedulerResource> availableResources,
               IChangeSet<ISchedulerResource> availableResourcesSetter,
               Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser)
        {
            // With no chooser given, the first resource in the set is used; this expects the set
            // to be non-empty whenever it is called, which TryRunTask checks.
            if (resourceChooser == null)
            {
                resourceChooser = new Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource>((sT, rS) => 
                    (CompareEnumerables.AccessIndex<ISchedulerResource>(rS, 0))
                );
            }

            lockObject = new object();
            this.availableResources = availableResources;
            this.availableResourcesSetter = availableResourcesSetter;
            this.resourceChooser = resourceChooser;
            switch (nextTaskPolicy)
            {
                case NextTaskPolicies.LastInFirstOut:
                    {
                        Stack<TaskDescription> stackedTasks = new Stack<TaskDescription>();
                        // The queue delegates are used without locking of their own; they rely on
                        // the caller holding lockObject.
                        hasTaskFunctor = delegate(out TaskDescription tD)
                        {
                            if (stackedTasks.Count < 1)
                            {
                                tD = null;
                                return false;
                            }
                            else
                            {
                                tD = stackedTasks.Pop();
                                return true;
                            }
                        };
                        addTaskFunctor = delegate(TaskDescription tD) { stackedTasks.Push(tD); };
                    }
                    break;
                case NextTaskPolicies.FirstInFirstOut:
                    {
                        Queue<TaskDescription> queuedTasks = new Queue<TaskDescription>();
                        hasTaskFunctor = delegate(out TaskDescription tD)
                        {
                            if (queuedTasks.Count < 1)
                            {
                                tD = null;
                                return false;
                            }
                            else
                            {
                                tD = queuedTasks.Dequeue();
                                return true;
                            }
                        };
                        addTaskFunctor = delegate(TaskDescription tD) { queuedTasks.Enqueue(tD); };
                    }
                    break;
                case NextTaskPolicies.HighestPriority:
                    {
                        // The comparer sees task1 as lesser when its priority is lower; "higher
                        // means more important" holds only if Heap.Get returns the maximum under
                        // this comparer.
                        Heap<TaskDescription> heap = new Heap<TaskDescription>(null, (TaskDescription task1, TaskDescription task2) => { return task1.priority < task2.priority; });

                        hasTaskFunctor = delegate(out TaskDescription tD)
                        {
                            if (heap.IsEmpty)
                            {
                                tD = null;
                                return false;
                            }
                            else
                            {
                                heap.Get(out tD);
                                return true;
                            }
                        };
                        addTaskFunctor = delegate(TaskDescription tD) { heap.Add(tD); };
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks whether the internal queue has a task.
        /// </summary>
        /// <returns>The next task in case of true. Or null in case of false.</returns>
        private bool HasTask( out TaskDescription tD )
        {
            return hasTaskFunctor( out tD );
        }

        private void AddTask( TaskDescription tD )
        {
            addTaskFunctor( tD );
        }

        /// <summary>
        /// Internal class to bundle a task and the submit priority together.
        /// </summary>
        class TaskDescription
        {
            public TaskDescription(SimpleScheduledTask scheduledTask, int priority)
            {
                this.scheduledTask = scheduledTask;
                this.priority = priority;
            }
            /// <summary>
            /// The task.
            /// </summary>
            public SimpleScheduledTask scheduledTask;
            /// <summary>
            /// The priority (higher means more important).
            /// </summary>
            public int priority;
            /// <summary>
            /// First check here wether it is null, because the resource can be provided later.
            /// </summary>
            public ISchedulerResource resource;
        };

        private void IncreaseCurrentParallel()
        {
            // Called only under lockObject, which keeps the per-instance counters consistent
            // without Interlocked.
            currentParallel++;
            if (currentParallel > maxParallel)
            {
                maxParallel = currentParallel;
                // The class-wide maximum is shared by all instances, so it needs a lock beyond the
                // per-instance lockObject.
                lock (typeof(SimpleScheduler))
                {
                    if (s_MaxParallel < maxParallel)
                        s_MaxParallel = maxParallel;
                }
            }
        }

        public SimpleScheduler(bool lifo, IReadSet<ISchedulerResource> availableResources,
               IChangeSet<ISchedulerResource> availableResourcesSetter,
               Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser)
            : this (FromLifo(lifo), availableResources, availableResourcesSetter, resourceChooser)
        {
        }

        public SimpleScheduler(NextTaskPolicies nextTaskPolicy, IReadSet<ISchedulerResource> availableResources,
                               IChangeSet<ISchedulerResource> availableResourcesSetter,
                               Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser)
        {
            Init(nextTaskPolicy, availableResources, availableResourcesSetter, resourceChooser);
        }

        public SimpleScheduler(bool lifo, int maxThreads)
            : this(FromLifo(lifo), maxThreads)
        {
        }

        /// <summary>
        /// Each of the maxThreads resources runs one task at a time, so at most maxThreads tasks
        /// run at once; with 0 no task ever starts.
        /// </summary>
        public SimpleScheduler(NextTaskPolicies nextTaskPolicy, int maxThreads)
        {
            Set<ISchedulerResource> freeThreads = new Set<ISchedulerResource>();
            for (int i = 0; i < maxThreads; i++)
            {
                freeThreads.Add(new SchedulerResource.ThreadSchedulerResource());
            }
            Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource> resourceChooser = 
                new Functor<IScheduledTask, IReadSet<ISchedulerResource>, ISchedulerResource>((sT, rS) => 
                    (CompareEnumerables.AccessIndex<ISchedulerResource>(rS, 0))
                );
            // The same set serves as both the readable pool and its setter, so removals and
            // additions show up directly in availableResources.
            Init(nextTaskPolicy, freeThreads, freeThreads, resourceChooser);
        }

        /// <summary>
        /// Always execute this as long as we have tasks and resources available.
        /// Stop when we do not have any available resources any more.
        /// </summary>
        private void TryRunTask()
        {
            // Every entry point that can reach this method (AddTaskAndTryRun,
            // AvailableResourcesChanged) already holds lockObject; the lock is re-entrant on the
            // same thread, so nesting is allowed.
            lock (lockObject)
            {
                // The handler is detached first so that removing a resource inside the loop cannot
                // re-enter this method through the Changed event.
                EnsureNotListeningToEvent();

                for (; ; )
                {
                    // Only when the pool is exhausted does the scheduler subscribe to Changed, so
                    // a resource being returned later restarts the loop.
                    if (availableResources.Count == 0)
                    {
                        // this means, we are waiting for resurces
                        EnsureListeningToEvent();
                        break;
                    }
                    else
                    {
                        TaskDescription taskDescrip;
                        if (!HasTask(out taskDescrip))
                        {
                            // An empty queue ends the loop without subscribing; the next
                            // SubmitTask or finished predecessor calls this method again.
                            break;
                        }

                        // The chooser must return a member of availableResources; a null result is
                        // later used to call Apply, which throws.
                        ISchedulerResource rSToBeScheduled = resourceChooser(taskDescrip.scheduledTask, availableResources);

                        taskDescrip.resource = rSToBeScheduled;

                        SimpleScheduledTask sT = taskDescrip.scheduledTask;

                        {
                            // Removal happens before Apply, so a resource that completes
                            // immediately and is added back again is never removed twice.
                            availableResourcesSetter.BeginTransaction(false);
                            availableResourcesSetter.Remove(rSToBeScheduled);
                            availableResourcesSetter.EndTransaction();
                        }

                        // The counter is raised before Apply because the completion callback may
                        // decrement it on another thread straight away.
                        IncreaseCurrentParallel();
                        VoidFunctor<IScheduler, ISchedulerResource, IScheduledTask> scheduledResourceComplete = ResourceCompleted;
                        rSToBeScheduled.Apply(this, sT, scheduledResourceComplete);

                        // SetStarted runs after Apply, so a short task can report finished before
                        // it is marked as started.
                        sT.SetStarted();
                    }
                }
            }
        }

        private void AvailableResourcesChanged(IReadSet<ISchedulerResource> sender, ReadSetChangedEventArgs<ISchedulerResource> eA)
        {
            lock (lockObject)
            {
                // if something happend to the set, just try to run
                TryRunTask();
            }
        }

        private void EnsureListeningToEvent()
        {
            lock (lockObject)
            {
                if (isRegisteredOnAvailableResourcesEvent)
                    return;

                availableResources.Changed += AvailableResourcesChanged;
                isRegisteredOnAvailableResourcesEvent = true;
            }
        }

        private void EnsureNotListeningToEvent()
        {
            lock (lockObject)
            {
                if (!isRegisteredOnAvailableResourcesEvent)
                    return;

                availableResources.Changed -= AvailableResourcesChanged;
                isRegisteredOnAvailableResourcesEvent = false;
            }
        }

        private void ResourceCompleted(IScheduler scheduler, ISchedulerResource schedulerResource, IScheduledTask scheduledTask)
        {
            SimpleScheduledTask sT = (SimpleScheduledTask) scheduledTask;

            // Returning the resource inside the lock changes availableResources; if TryRunTask is
            // subscribed, the Changed event re-enters it here and starts the next queued task.
            lock (lockObject)
            {
                sT.SetFinished(this);
                // currentParallel mirrors the number of resources removed from the pool and not
                // yet given back.
                currentParallel--;
                finishedTasks++;
                {
                    availableResourcesSetter.BeginTransaction(false);
                    availableResourcesSetter.Add(schedulerResource);
                    availableResourcesSetter.EndTransaction();
                }
            }
        }

        private void AddTaskAndTryRun(SimpleScheduledTask sT, ITask task, int priority)
        {
            lock (lockObject)
            {
                AddTask(new TaskDescription(sT, priority));
                TryRunTask();
            }
        }

        public override IScheduledTask SubmitTask(ITask task, int priority, IEnumerable<IScheduledTask> predecessors, VoidFunctor<IScheduler, IScheduledTask> callback)
        {
            SimpleScheduledTask sT = new SimpleScheduledTask(task);

            if (callback != null)
                sT.AddCallback(callback);

            if (predecessors != null)
            {
                int waitCounter = 0;
                object waitCounterLock = new object();
                // The lock is held while callbacks are registered, so a predecessor finishing on
                // another thread cannot drive the counter to zero before every predecessor has
                // been counted.
                lock (waitCounterLock)
                {
                    // Every predecessor must be a SimpleScheduledTask; any other IScheduledTask
                    // makes the cast in this foreach throw.
                    foreach (SimpleScheduledTask other in predecessors)
                    {
                        // AddCallback returns false when it stored the callback, so the predecessor
                        // is still running and is counted; it returns true without storing the
                        // callback when the predecessor has already finished, which is not counted.
                        if (!other.AddCallback((IScheduler a, IScheduledTask b) =>
                        {
                            lock (waitCounterLock)
                            {
                                waitCounter--;
                                // Because the loop holds the lock, the callbacks can only run
                                // after counting is done; the task is then enqueued once, when the
                                // last predecessor finishes.
                                if (waitCounter <= 0)
                                    AddTaskAndTryRun(sT, task, priority);
                            }
                        }))
                            waitCounter++;
                    }
                    // With every predecessor already finished (or none given), the counter stays 0
                    // and the task is enqueued straight away below.
                    if (waitCounter > 0)
                        return sT;
                }
            }

            AddTaskAndTryRun(sT, task, priority);

            return sT;
        }
    }
}
