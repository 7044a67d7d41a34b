/*
 * Presents a non-generic sequence as a typed one by wrapping its enumerator in
 * WrapTypelessEnumerator.
 */
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
	[ComVisible(false)]
	public class WrapTypelessEnumerable<T> : DisposableBase, IEnumerable<T>
	{
		private IEnumerable m_Enumerable;

		#region Create
		/// <summary>
		/// A null input gives an empty sequence, and an input that already implements
		/// IEnumerable&lt;T&gt; is returned as is, so a wrapper is built only when needed.
		/// </summary>
		public static IEnumerable<T> Create(IEnumerable eN)
		{
			if (eN == null)
			{
				return new EmptyEnumerable<T>();
			}

			IEnumerable<T> result = eN as IEnumerable<T>;
			if (result != null)
			{
				return result;
			}

			return new WrapTypelessEnumerable<T>(eN);
		}
		#endregion

		#region Constructor
		public WrapTypelessEnumerable(IEnumerable eN)
		{
			m_Enumerable = eN;
		}
		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return new WrapTypelessEnumerator<T>(m_Enumerable.GetEnumerator());
		}

		/// <summary>
		/// The non-generic path hands out the underlying enumerator without wrapping it.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Enumerable.GetEnumerator();
		}

		#endregion

		#region Dispose
		public override void Dispose()
		{
			base.Dispose();

			// Releases the reference to the wrapped sequence.
			m_Enumerable = null;
		}
		#endregion
	}
}
