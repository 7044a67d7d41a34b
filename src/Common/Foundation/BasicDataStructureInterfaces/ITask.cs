/*
 * Runs a task in place, given its scheduler and scheduled handle, and returns a problem
 * description.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ITask
	{
		IProblemDesc ExecuteLocally(IScheduler scheduler, IScheduledTask scheduledTask);
	}
}
