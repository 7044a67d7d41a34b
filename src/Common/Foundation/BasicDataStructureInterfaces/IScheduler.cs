/*
 * Accepts a task with a priority, the scheduled tasks it depends on and a callback, and returns a
 * handle for that submission.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IScheduler
	{
		IScheduledTask SubmitTask(ITask task, int priority, IEnumerable<IScheduledTask> predecessors, VoidFunctor<IScheduler, IScheduledTask> callback);
	}
}
