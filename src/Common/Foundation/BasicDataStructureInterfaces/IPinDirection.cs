/*
 * Describes a pin's direction as five separate flags for input, output, bus, power and reference.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IPinDirection
	{
		bool IsIn { get; }
		bool IsOut { get; }
		bool IsBus { get; }
		bool IsPower { get; }
		bool IsReference { get; }
	}
}
