/*
 * Extends ITypeFactory with a generic creation call that takes a type name, an error-handling flag
 * and constructor arguments.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IExtendedTypeFactory : ITypeFactory
	{
		T CreateObjectEx<T>(string typeName, bool throwOnError, params object[] constructorParams);
	}
}
