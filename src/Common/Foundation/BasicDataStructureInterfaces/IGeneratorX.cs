using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Produces values of T and reports how many it can produce.
	/// </summary>
	[ComVisible(false)]
	public interface IGeneratorX<T> :IAdditionalInformation
	{
		/// <summary>
		/// Just known as Generate. But DIDcore has a class Generator as static subtype for special use!!
		/// </summary>
		T Generate(params object[] args);
		/// <summary>
		/// Same as Generate but takes its arguments as an IList.
		/// </summary>
		T Generate1(System.Collections.IList args);
		IEnumerable<T> GenerateMultiple(int n, params object[] args);
		IEnumerable<T> GenerateMultiple1(int n, System.Collections.IList args);
		/// <summary>
		/// Bool3 leaves room for an answer other than yes or no about count n.
		/// </summary>
		Bool3 CanGenerateMultiple(int n, params object[] args);
		Bool3 CanGenerateMultiple1(int n, System.Collections.IList args);
		/// <summary>
		/// Reports the inclusive bounds callers should keep n within when calling GenerateMultiple.
		/// </summary>
		void GetGenerateMultipleRange(out int min, out int max, params object[] args);
		void GetGenerateMultipleRange1(out int min, out int max, System.Collections.IList args);
	}
}
