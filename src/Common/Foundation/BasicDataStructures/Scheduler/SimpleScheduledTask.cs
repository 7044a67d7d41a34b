/*
 * Tracks one task's started and finished flags and the callbacks waiting for it to finish.
 * AddCallback and SetFinished share a lock. A callback is therefore either queued before the
 * finish and run by SetFinished, or refused with a true return. These two methods never store a
 * callback after the finish or run a stored one twice.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Scheduler
{
  [ComVisible(false)]
  public class SimpleScheduledTask : ScheduledTaskBase
  {
    #region fields
    private readonly object lockObject = new object();
    private bool started;
    private bool finished;
    private ITask task;
    /// <summary>
    /// Created on the first AddCallback and set back to null once SetFinished takes it.
    /// </summary>
    private IList<VoidFunctor<IScheduler, IScheduledTask>> callbacks;
    #endregion

    #region methods
    public void SetStarted()
    {
      this.started = true;
    }

    public void SetFinished(IScheduler scheduler)
    {
      IList<VoidFunctor<IScheduler, IScheduledTask>> callbacksToRun = null;
      lock (lockObject)
      {
        finished = true;
        // The list is taken and cleared under the lock but run after the lock is released. A
        // second SetFinished finds null and runs nothing.
        callbacksToRun = callbacks;
        callbacks = null;
      };
      if (callbacksToRun != null)
      {
        foreach (VoidFunctor<IScheduler, IScheduledTask> vF in callbacksToRun)
        {
          // An exception from one callback is swallowed so the remaining callbacks still run.
          try
          {
            vF.Invoke(scheduler, this);
          }
          catch (Exception) { }
        }
      }
    }

    public bool AddCallback(VoidFunctor<IScheduler, IScheduledTask> f)
    {
      lock (lockObject)
      {
        // Already finished: the callback is not stored, and true tells the caller it will not be
        // run here.
        if (this.finished) { return true; }
        if (callbacks == null)
        {
          callbacks = new List<VoidFunctor<IScheduler, IScheduledTask>>();
        }
        callbacks.Add(f);
      }
      return false;
    }
    #endregion
    #region construction
    public SimpleScheduledTask(ITask task)
    {
      this.task = task;
    }
    #endregion
    #region overrides
    public override bool Started
    {
      get { return started; }
    }

    public override bool Finished
    {
      get { return finished; }
    }

    public override ITask Task
    {
      get { return task; }
    }
    #endregion
  }
}
