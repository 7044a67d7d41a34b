/*
 * Abstract ITask base that leaves ExecuteLocally, its only member, to subclasses such as
 * FunctorBasedTask.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Task
{
    [ComVisible(false)]
    public abstract class TaskBase : ITask
    {
        public abstract IProblemDesc ExecuteLocally(IScheduler scheduler, IScheduledTask scheduledTask);
    }
}
