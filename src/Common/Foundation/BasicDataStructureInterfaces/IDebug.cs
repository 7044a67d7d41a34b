/*
 * Gives an object a read-only debug identifier and a settable, untyped debug tag.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IDebug
	{
		object DebugId { get; }
		object DebugTag { get; set; }
	}
}
