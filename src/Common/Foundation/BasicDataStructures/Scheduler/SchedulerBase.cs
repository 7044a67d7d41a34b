/*
 * Abstract base for schedulers. Its one operation, submitting a task with a priority, predecessor
 * tasks and a completion callback, is left to subclasses.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Scheduler
{
  [ComVisible(false)]
  public abstract class SchedulerBase : IScheduler
  {
    public abstract IScheduledTask SubmitTask(ITask task, int priority, IEnumerable<IScheduledTask> predecessors,  VoidFunctor<IScheduler, IScheduledTask> callback);

  }
}
