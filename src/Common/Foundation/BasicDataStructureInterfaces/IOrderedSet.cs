/*
 * Extends a set with positions, so items can be found, inserted and removed by index or relative
 * to an existing item.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IOrderedSet<T> : ISet<T>
	{
		int IndexOf(T item);
		/// <summary>
		/// Redeclared with new, so calls through this interface bind here rather than to the
		/// inherited Add.
		/// </summary>
		new bool Add(T item);
		bool Insert(int index, T item);
		void InsertRange(int index, IEnumerable<T> items);
		bool Remove(T item, out int index);
		void RemoveRange(int index, int count);
		T GetAt(int index);
		void AddRange(IEnumerable<T> items);
		bool InsertBefore(T item, T newValue);
		void InsertRangeBefore(T item, IEnumerable<T> values);
		bool InsertAfter(T item, T newValue);
		void InsertRangeAfter(T item, IEnumerable<T> values);
	}
}
