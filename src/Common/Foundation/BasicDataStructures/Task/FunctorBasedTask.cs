/*
 * Adapts a plain functor into a TaskBase so scheduled work can be supplied as a delegate.
 * Initialize registers this adapter as the scheduler's task creator; each functor passed to that
 * creator is then wrapped in a new FunctorBasedTask whose ExecuteLocally invokes it with the
 * scheduler and scheduled task.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Task
{
    [ComVisible(false)]
    public class FunctorBasedTask : TaskBase
    {
        private Functor<IScheduler, IScheduledTask, IProblemDesc> m_ExecuteLocallyFunctor;

        public static void Initialize()
        {
            ISchedulerServicePoint.SetTaskCreator1(f => new FunctorBasedTask(f));
        }

        public FunctorBasedTask(Functor<IScheduler, IScheduledTask, IProblemDesc> executeLocallyFunctor)
        {
            m_ExecuteLocallyFunctor = executeLocallyFunctor;
        }

        public override IProblemDesc ExecuteLocally(IScheduler scheduler, IScheduledTask scheduledTask)
        {
            return m_ExecuteLocallyFunctor(scheduler, scheduledTask);
        }


    }
}
