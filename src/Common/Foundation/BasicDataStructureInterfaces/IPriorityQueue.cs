/*
 * Holds items of type T that leave one at a time through RemoveTop, with the count kept as a long
 * rather than an int.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IPriorityQueue<T> : IEnumerable<T>
	{
		long Count { get; }
		T RemoveTop();
		void Add(T t);
		void Add(IEnumerable<T> eN);
		void Clear();
	}
}
