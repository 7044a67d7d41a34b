using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	/// <summary>
	/// returns a flattened version of the given forest.
	/// If a filter is provided the flattened forest is filtered
	/// by a given function, for objects, where the filter applies,
	/// only all children are shown. If filter(o)==true then children(o)=empty list.
	///
	/// </summary>
	[ComVisible(false)]
	public partial class FlattenedForest<T> : BasicForest<T>
	{
		readonly object lockObject = new object();
		IForest<T> m_Forest;
		IProperty<T, bool> m_Filter;
		Functor<T, bool> m_FilterFunctor;

		/// <summary>
		/// Caches each node's flattened child list; it is cleared on every forest or filter change,
		/// since any such change can make entries stale.
		/// </summary>
		ConcurrentDictionary<T, IEnumerable<T>> m_Cache;

		/// <summary>
		/// Sets a new filter function.
		/// </summary>		
		public void SetFilter(IFunction<T, bool> filter)
		{
			lock (lockObject)
			{
				SetFilterInternal(filter);
			}
			RaiseEvent(null);
		}

		void SetFilterInternal(IFunction<T, bool> filter)
		{
			Functor<T, bool> funcFilter = null;

			if (filter != null)
			{
				funcFilter = filter.Apply;
			}

			SetFilterInternal(funcFilter);
		}

		/// <summary>
		/// Sets a new filter function.
		/// </summary>		
		public void SetFilter(Functor<T, bool> filter)
		{
			lock (lockObject)
			{
				SetFilterInternal(filter);
			}
			RaiseEvent(null);
		}

		void SetFilterInternal(Functor<T, bool> filter)
		{
			SetFilterIntern(null);

			// The functor is assigned after the old filter state is reset; it is not reference
			// counted here.
			m_FilterFunctor = filter;
		}

		/// <summary>
		/// public default constructor.
		/// </summary>
		public FlattenedForest()
		{
			m_Cache = new ConcurrentDictionary<T, IEnumerable<T>>();
		}

		/// <summary>
		/// constructor taking a forest to be flattened and a function that 
		/// filters nodes which value is true. Children of these nodes will not be shown.
		/// With the SetFilter member function a new filterfunction can be set.
		/// </summary>		
		public FlattenedForest(IForest<T> forest, IProperty<T, bool> filter)
			: this()
		{
			Forest = forest;

			SetFilter(filter);
		}

		/// <summary>
		/// constructor taking a forest to be flattened and a function that 
		/// filters nodes which value is true. Children of these nodes will not be shown.
		/// With the SetFilter member function a new filterfunction can be set.
		/// </summary>		
		public FlattenedForest(IForest<T> forest, IFunction<T, bool> filter)
			: this()
		{
			Forest = forest;

			SetFilter(filter);
		}

		/// <summary>
		/// constructor taking a forest to be flattened and a function that 
		/// filters nodes which value is true. Children of these nodes will not be shown.
		/// With the SetFilter member function a new filterfunction can be set.
		/// </summary>		
		public FlattenedForest(IForest<T> forest, Functor<T, bool> filter)
			: this()
		{
			Forest = forest;

			SetFilter(filter);
		}

		void ForestEventHandler(object sender, ForestChangedEventArgs<T> e)
		{
			// The cache is cleared before the event is raised so listeners that query the forest
			// again see fresh child lists.
			m_Cache.Clear();

			RaiseEvent(null);
		}

		void PropertyEventHandler(object sender, PropertyChangedEventArgs<T, bool> e)
		{
			m_Cache.Clear();

			RaiseEvent(null);
		}

		public override IEnumerable<T> TopNodes
		{
			get
			{
				return new FlattenEnumerable<T>(m_Forest.TopNodes, ChildEnumerator);
			}
			set
			{
				throw new Exception("FlattenedForest.TopNodes not implemented");
			}
		}

		IEnumerator<T> ChildEnumerator(T t)
		{
			// A node for which the filter is true is not descended into, so its children are left
			// out of the flattened sequence.
			if (m_FilterFunctor != null && m_FilterFunctor(t))
				return null;
			else		
				return m_Cache.GetOrAdd(t, (tuple) => { return Children(tuple); }).GetEnumerator();
		}

		public override IEnumerable<T> Children(T t)
		{
			return new FlattenEnumerable<T>(m_Forest.Children(t), ChildEnumerator);
		}

		public override void Dispose()
		{
			Forest = null;
			SetFilter((IProperty<T, bool>)null);
			// Cleared last because SetFilter above may still trigger handlers that use the cache.
			m_Cache = null;

			base.Dispose();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("FlattenedForest(");
			DebugHelper.AppendDebugInfo(this, sb, true);
			sb.Append(")");

			return sb.ToString();
		}
	}
}
