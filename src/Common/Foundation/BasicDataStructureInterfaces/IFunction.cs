/*
 * Narrows a relation from T to R to a mapping, with a single-value Apply and a form that takes and
 * returns enumerables.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IFunction<T, R> : IRelation<T, R>
	{
		R Apply(T t);
		IEnumerable<R> Apply(IEnumerable<T> eN);
	}
}
