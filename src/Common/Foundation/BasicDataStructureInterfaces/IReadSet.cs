/*
 * Presents a read-only set that is also enumerable and usable as a function from T to bool, with
 * membership tests, a long count and change notification.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IReadSet<T> : IFunction<T, bool>, IEnumerable<T>
	{
		long Count { get; }
		bool IsEmpty { get; }
		bool IsIn(T t);
		bool IsNotIn(T t);
		event VoidFunctor<IReadSet<T>, ReadSetChangedEventArgs<T>> Changed;
	}
}
