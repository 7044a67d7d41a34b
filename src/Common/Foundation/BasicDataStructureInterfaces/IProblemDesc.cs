/*
 * Reports the outcome of a task as a single success flag.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IProblemDesc
	{
		bool Success { get; }
	}
}
