/*
 * Reaches properties, children and equality comparers of objects of type T by string name rather
 * than through compiled members, so values travel as object and types as IType. Every lookup
 * exists twice: the form ending in 1 takes extra arguments as an IList, the other as a params
 * array. Setters report through a bool whether they took effect. Children are grouped under a
 * named hierarchy, comparers are fetched by name, and the Changed event can be fired from outside
 * through RaiseEvent.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IExternalizedObjects<T>
	{
		object GetPropertyValue1(T obj, string propName, System.Collections.IList addArgs);
		object GetPropertyValue(T obj, string propName, params object[] addArgs);
		bool SetPropertyValue1(T obj, string propName, object value, System.Collections.IList addArgs);
		bool SetPropertyValue(T obj, string propName, object value, params object[] addArgs);

		IType GetPropertyType1(T obj, string propName, System.Collections.IList addArgs);
		IType GetPropertyType(T obj, string propName, params object[] addArgs);
		bool SetPropertyType1(T obj, string propName, IType type, System.Collections.IList addArgs);
		bool SetPropertyType(T obj, string propName, IType type, params object[] addArgs);

		/// <summary>
		/// Settability comes back as a Bool3 rather than a plain bool.
		/// </summary>
		Bool3 GetPropertyIsSettable1(T obj, string propName, System.Collections.IList addArgs);
		Bool3 GetPropertyIsSettable(T obj, string propName, params object[] addArgs);

		IEnumerable<T> GetChildren1(T obj, string hierName, System.Collections.IList addArgs);
		IEnumerable<T> GetChildren(T obj, string hierName, params object[] addArgs);
		bool SetChildren1(T obj, string hierName, IEnumerable<T> children, System.Collections.IList addArgs);
		bool SetChildren(T obj, string hierName, IEnumerable<T> children, params object[] addArgs);

		IEqualityComparer<T> GetEqualityComparer1(string equalName, System.Collections.IList addArgs);
		IEqualityComparer<T> GetEqualityComparer(string equalName, params object[] addArgs);

		event VoidFunctor<object, ExternalizedObjectsChangedEventArgs<T>> Changed;

		void RaiseEvent(ExternalizedObjectsChangedEventArgs<T> eA);
	}
}
