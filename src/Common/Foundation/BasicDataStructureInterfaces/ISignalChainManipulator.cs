using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Marks a signal chain whose blocks, pins and connections can be changed; nothing is called
	/// through it.
	/// </summary>
	[ComVisible(false)]
	public interface ISignalChainManipulator<T>
	{
	}
}
