/*
 * A tuple of any length whose values share one type, backed by a list. Two tuples are equal when
 * they hold equal values in the same order, and the hash is built from every element. ValueList
 * exposes the live list. Dispose drops the list, after which the other members that read it throw
 * NullReferenceException.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// Basic implementation of an n-tuple.
	/// </summary>
	/// <typeparam name="T">
	/// Type of the components of the tuple.
	/// </typeparam>
	[ComVisible (false)]
	public class NTuple<T> : IDisposable
	{
		private List<T> m_List;

		public static NTuple<T> Create (params T[] values)
		{
			return new NTuple<T> (values);
		}

		public void Add (T t)
		{
			m_List.Add (t);
		}

		public NTuple ()
		{
			m_List = new List<T> ();
		}

		public NTuple (IEnumerable<T> eN)
		{
			m_List = new List<T> (eN);
		}

		public NTuple (IEnumerable<T> eN, Int32 count)
		{
			m_List = new List<T> (count);
			// Keeps at most count values from eN because count is decremented after each test.
			// With count 2 and five inputs, only the first two are kept. A count of zero keeps
			// none, and a negative count throws from the List constructor.
			foreach (var value in eN)
			{
				if (count-- <= 0)
					break;
				m_List.Add (value);
			}
		}

		/// <summary>
		/// The cast selects the IEnumerable constructor instead of this one, and the array's values
		/// are copied into a new list.
		/// </summary>
		public NTuple (params T[] args)
			: this ((IEnumerable<T>) args)
		{
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public T Value (Int32 i)
		{
			return m_List[i];
		}

		public IList<T> ValueList
		{
			// The internal list itself, so edits made through it change this tuple's equality and
			// hash.
			get { return m_List; }
		}

		public override bool Equals (Object obj)
		{
			var nTuple = obj as NTuple<T>;
			if (nTuple == null)
				return false;

			var count = m_List.Count;
			if (count != nTuple.m_List.Count)
				return false;

			for (var i = 0;i < count;i++)
			{
				// Object.Equals handles a null element on either side before calling an element's
				// own Equals.
				if (!Object.Equals (m_List[i], nTuple.m_List[i]))
					return false;
			}

			return true;
		}

		public static bool operator == (NTuple<T> nT1, NTuple<T> nT2)
		{
			// The reference check makes null == null true. A null left operand with a non-null
			// right is false, and a non-null left defers to Equals, which returns false for a null
			// right.
			if (ReferenceEquals (nT1, nT2))
				return true;

			if (ReferenceEquals (nT1, null))
				return false;

			return nT1.Equals (nT2);
		}

		public static bool operator != (NTuple<T> nT1, NTuple<T> nT2)
		{
			return !(nT1 == nT2);
		}

		public override int GetHashCode ()
		{
			// Starts at 11, then for each element multiplies by 17 and adds the element's hash, or
			// 12753 for null. For ints 1 and 2 this gives (11*17+1)*17+2 = 3198.
			var n = 11;
			foreach (var t in m_List)
			{
				n *= 17;
				if (ReferenceEquals (t, null))
					n += 12753;
				else
					n += t.GetHashCode ();
			}

			return n;
		}

		public void Dispose ()
		{
			if (m_List == null)
				return;

			// A later call finds the list already null and returns, so Dispose can be called
			// repeatedly.
			m_List = null;
		}

		public override String ToString ()
		{
			var sb = new StringBuilder ();
			sb.Append ("(");
			var first = true;
			foreach (var value in m_List)
			{
				if (first)
					first = false;
				else
					sb.Append (", ");
				// Append writes nothing for a null element; values 1, 2, 3 give "(1, 2, 3)" and an
				// empty tuple gives "()".
				sb.Append (value);
			}
			sb.Append (")");
			return sb.ToString ();
		}
	}
}
