using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SchedulerResource
{
    /// <summary>
    /// A scheduler resource that executes each task on a thread pool thread
    /// and reports the completion to the scheduler afterwards.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ThreadSchedulerResource : ISchedulerResource
    {
        public ThreadSchedulerResource()
        {
        }

        public void Apply(IScheduler scheduler, IScheduledTask scheduledTask, VoidFunctor<IScheduler, ISchedulerResource, IScheduledTask> completeFunctor)
        {
            Functor<IScheduler, IScheduledTask, IProblemDesc> execute = scheduledTask.Task.ExecuteLocally;
            // The continuation runs whether execute finishes normally or throws, so the resource
            // always goes back to the scheduler; the returned IProblemDesc is not read.
            System.Threading.Tasks.Task.Run<IProblemDesc>(() => execute(scheduler, scheduledTask))
                .ContinueWith(finished => completeFunctor(scheduler, this, scheduledTask));
        }
    }
}
