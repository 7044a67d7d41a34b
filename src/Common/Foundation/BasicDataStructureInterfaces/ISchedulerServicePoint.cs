/*
 * Builds scheduler tasks through a creator delegate registered at run time and adds IScheduler
 * extensions that wrap plain callbacks into tasks and submit them. Void callbacks are adapted to
 * the creator's shape, then handed to IScheduler.SubmitTask with defaults filled in for the
 * omitted arguments. SetTaskCreator1 must be called before any CreateTask or SubmitTask use.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ISchedulerServicePoint
    {
        private static Functor<Functor<IScheduler, IScheduledTask, IProblemDesc>, ITask> s_TaskCreator1 = null;
        public static void SetTaskCreator1(Functor<Functor<IScheduler, IScheduledTask, IProblemDesc>, ITask> creator)
        {
            s_TaskCreator1 = creator;
        }

        public static ITask CreateTask(Functor<IScheduler, IScheduledTask, IProblemDesc> localExecution)
        {
            // Invokes the registered creator directly; with none registered, invoking the null
            // delegate throws a NullReferenceException.
            return ISchedulerServicePoint.s_TaskCreator1.Invoke(localExecution);
        }

        public static ITask CreateTask(VoidFunctor<IScheduler, IScheduledTask> localExecution)
        {
            // Adapter: runs the void callback and then returns null as its IProblemDesc, so it
            // fits the creator's Functor shape.
            return CreateTask(delegate(IScheduler scheduler, IScheduledTask scheduledTask) { localExecution(scheduler, scheduledTask);return null; });
        }

        public static IScheduledTask SubmitTask(this IScheduler scheduler, VoidFunctor<IScheduler, IScheduledTask> f)
        {
            // Defaults: priority 0, no predecessors and no completion callback, passed as 0 and
            // null.
            return scheduler.SubmitTask(CreateTask(f), 0, null, null);
        }

        public static IScheduledTask SubmitTask(this IScheduler scheduler, VoidFunctor<IScheduler, IScheduledTask> f, int priority)
        {
            return scheduler.SubmitTask(CreateTask(f), priority, null, null);
        }

        public static IScheduledTask SubmitTask(this IScheduler scheduler, VoidFunctor<IScheduler, IScheduledTask> f, int priority, IEnumerable<IScheduledTask> predecessors)
        {
            return scheduler.SubmitTask(CreateTask(f), priority, predecessors, null);
        }

        public static IScheduledTask SubmitTask(this IScheduler scheduler, VoidFunctor<IScheduler, IScheduledTask> f, int priority, IEnumerable<IScheduledTask> predecessors, VoidFunctor<IScheduler, IScheduledTask> callback)
        {
            return scheduler.SubmitTask(CreateTask(f), priority, predecessors, callback);
        }

        public static void SubmitTaskAndWait(this IScheduler scheduler, VoidFunctor<IScheduler, IScheduledTask> f, int priority, IEnumerable<IScheduledTask> predecessors)
        {
            bool cont = false;
            // The completion callback only flips a captured flag; the loop below polls it every
            // millisecond, so the calling thread blocks until the scheduler invokes the callback
            // and stays blocked if it never does.
            VoidFunctor<IScheduler, IScheduledTask> finished = delegate(IScheduler sched, IScheduledTask task) {cont = true;};
            SubmitTask(scheduler, f, priority, predecessors, finished);
            while (!cont)
            {
                System.Threading.Thread.Sleep(1); // wait a millisecond before trying again
            }
        }

        private static IEnumerable<IScheduledTask> emtpyScheduledTaskList = new IScheduledTask[0];
    }
}
