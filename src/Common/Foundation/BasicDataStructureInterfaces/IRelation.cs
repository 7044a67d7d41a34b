/*
 * Models a binary relation between T1 and T2 whose membership answers are Bool3 values, browsable
 * forward from T1 or backward from T2; a separate extension supplies the inverse relation.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface IRelationExtensionInverseRelation<T1, T2>
	{
		IRelation<T2, T1> InverseRelation { get; }
	}

	[ComVisible(false)]
	public interface IRelation<T1, T2>
	{
		Bool3 IsIn(T1 t1, T2 t2);
		Bool3 IsIn(Pair<T1, T2> v);
		IEnumerable<Bool3> IsIn(IEnumerable<Pair<T1, T2>> eN);
		IEnumerable<T1> PreSet { get; }
		IEnumerable<T2> PostSet { get; }
		IEnumerable<T2> GetRelatedForward(T1 t);
		IEnumerable<T1> GetRelatedBackward(T2 t);
	}
}
