/*
 * Tracks one submitted task through a started flag and a finished flag.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IScheduledTask
	{
		bool Started { get; }
		bool Finished { get; }
		ITask Task { get; }
	}
}
