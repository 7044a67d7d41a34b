/*
 * Shortcut factory methods that let type inference supply the generic arguments when building
 * Pair, Triple, Quadruple and Quintuple instances. GetArg makes a name/value Pair of string and
 * object.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A subsystem holding methods for comfortable instantiation of
	/// tuples.
	/// </summary>
	[ComVisible (false)]
	public static class FTuple
	{
		/// <summary>
		/// For example, GetArg("count", 3) boxes 3 into a Pair&lt;String, Object&gt;.
		/// </summary>
		public static Pair<String, Object> GetArg (String name, Object value)
		{
			return new Pair<String, Object> (name, value);
		}

		public static Pair<T1, T2> Get<T1, T2> (T1 t1, T2 t2)
		{
			return new Pair<T1, T2> (t1, t2);
		}

		public static Triple<T1, T2, T3> Get<T1, T2, T3> (T1 t1, T2 t2, T3 t3)
		{
			return new Triple<T1, T2, T3> (t1, t2, t3);
		}

		public static Quadruple<T1, T2, T3, T4> Get<T1, T2, T3, T4> (T1 t1, T2 t2, T3 t3, T4 t4)
		{
			return new Quadruple<T1, T2, T3, T4> (t1, t2, t3, t4);
		}

		public static Quintuple<T1, T2, T3, T4, T5> Get<T1, T2, T3, T4, T5> (T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
		{
			return new Quintuple<T1, T2, T3, T4, T5> (t1, t2, t3, t4, t5);
		}
	}
}
