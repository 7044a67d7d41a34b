using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Creates objects by type name, qualified name, CLSID or ProgID.
	/// </summary>
	[ComVisible(false)]
	public interface ITypeFactory
	{
		T CreateObjectFromAssembly<T>(string typeName, string assemblyName, bool throwOnError, params object[] constructorParams);
		T CreateObjectQualified<T>(string fullName, bool throwOnError, params object[] constructorParams);
		T CreateObjectFromCLSID<T>(Guid clsid, bool throwOnError);
		T CreateObjectFromProgID<T>(string progId, bool throwOnError);
	}
}
