/*
 * Interface for reaching the values, types, settability, child collections and equality objects of
 * an object by name rather than by member, each access taking extra arguments. Every operation
 * comes in two shapes: the name ending in 1 takes the extra arguments as a non-generic IList, and
 * the plain name takes them as a params array. The getters for values, types, settability and
 * children also have Once forms in both shapes. Setters report their outcome as a bool, and the
 * Changed event passes the sender as object together with GenericObjectChangedEventArgs.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IGenericObject
	{
		object GetPropertyValue1(string propName, System.Collections.IList addArgs);
		object GetPropertyValue(string propName, params object[] addArgs);
		object GetPropertyValue1Once(string propName, System.Collections.IList addArgs);
		object GetPropertyValueOnce(string propName, params object[] addArgs);
		bool SetPropertyValue1(string propName, object value, System.Collections.IList addArgs);
		bool SetPropertyValue(string propName, object value, params object[] addArgs);

		IType GetPropertyType1(string propName, System.Collections.IList addArgs);
		IType GetPropertyType(string propName, params object[] addArgs);
		IType GetPropertyType1Once(string propName, System.Collections.IList addArgs);
		IType GetPropertyTypeOnce(string propName, params object[] addArgs);
		bool SetPropertyType1(string propName, IType type, System.Collections.IList addArgs);
		bool SetPropertyType(string propName, IType type, params object[] addArgs);

		/// <summary>
		/// Settability is answered as a Bool3 rather than a bool.
		/// </summary>
		Bool3 GetPropertyIsSettable1(string propName, System.Collections.IList addArgs);
		Bool3 GetPropertyIsSettable(string propName, params object[] addArgs);
		Bool3 GetPropertyIsSettable1Once(string propName, System.Collections.IList addArgs);
		Bool3 GetPropertyIsSettableOnce(string propName, params object[] addArgs);

		/// <summary>
		/// Children are looked up under a hierarchy name, so the name selects which child
		/// collection is read or replaced.
		/// </summary>
		IEnumerable<object> GetChildren1(string hierName, System.Collections.IList addArgs);
		IEnumerable<object> GetChildren(string hierName, params object[] addArgs);
		IEnumerable<object> GetChildren1Once(string hierName, System.Collections.IList addArgs);
		IEnumerable<object> GetChildrenOnce(string hierName, params object[] addArgs);
		bool SetChildren1(string hierName, IEnumerable<object> children, System.Collections.IList addArgs);
		bool SetChildren(string hierName, IEnumerable<object> children, params object[] addArgs);
		/// <summary>
		/// Equality objects are looked up by an equality name, with the same two argument shapes
		/// but no Once form.
		/// </summary>
		object GetEqualityObject1(string equalName, System.Collections.IList addArgs);
		object GetEqualityObject(string equalName, params object[] addArgs);
		event VoidFunctor<object, GenericObjectChangedEventArgs> Changed;
	}
}
