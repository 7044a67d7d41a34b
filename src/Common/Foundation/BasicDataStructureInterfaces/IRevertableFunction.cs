/*
 * Adds to a function from T to R a ReverseApply that maps results back to arguments, singly or as
 * sequences.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IRevertableFunction<T, R> : IFunction<T, R>
	{
		T ReverseApply(R r);
		IEnumerable<T> ReverseApply(IEnumerable<R> eN);
	}
}
