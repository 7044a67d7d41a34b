/*
 * Looks up an untyped setting value by its name.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ISetting
	{
		object Get(string name);
	}
}
