using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// A forest whose elements carry marks of type M.
	/// </summary>
	[ComVisible(false)]
	public interface IMarkedForest<T, M> : IForest<T>
	{
		/// <summary>
		/// All marks used in the forest.
		/// </summary>
		IEnumerable<M> Marks();
		IEnumerable<M> Marks(T element);
		bool IsMarked(M mark);
		bool IsMarked(T element, M mark);
	}
}
