/*
 * Abstract base for a scheduled task; whether it has started or finished, and the task it wraps,
 * are left to subclasses.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Scheduler
{
  [ComVisible(false)]
  public abstract class ScheduledTaskBase : IScheduledTask
  {
    public abstract bool Started { get; }

    public abstract bool Finished { get; }

    public abstract ITask Task { get; }
  }
}
