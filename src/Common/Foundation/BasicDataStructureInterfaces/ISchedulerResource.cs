/*
 * Lets a resource act on a scheduled task for a scheduler, taking a completion callback typed on
 * scheduler, resource and task.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ISchedulerResource
	{
		void Apply(IScheduler scheduler, IScheduledTask scheduledTask, VoidFunctor<IScheduler, ISchedulerResource, IScheduledTask> completeFunctor);
	}
}
