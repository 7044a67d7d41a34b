using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <summary>
	/// Use a forest with a translator to Handles (types &gt; long), translating from type T to H and from H to T for implmentation.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HandleForest<H, T> : BasicForest<H>
	{
		#region Members ---------------
		/// <summary>
		/// Must convert both ways: handles out to callers, and back to nodes for the wrapped
		/// forest.
		/// </summary>
		private IRevertableFunction<T, H> m_Translator;
		private IForest<T> m_Forest;
		#endregion

		#region Public Methods

		/// <summary>
		/// Apply the translator function
		/// </summary>
		public IRevertableFunction<T, H> Translator { get { return m_Translator; } }

		public H TranslateToHandle(T t) { return m_Translator.Apply(t); }

		public T TranslateFromHandle(H h) { return m_Translator.ReverseApply(h); }


		/// <summary>
		/// Constructor
		/// </summary>
		public HandleForest(IForest<T> forest, IRevertableFunction<T, H> translator)
		{
			m_Translator = translator;
			m_Forest = forest;
		}
		#endregion

		#region Overridden methods

		private List<H> m_TopNodes;

		/// <summary>
		/// IForest overload
		/// </summary>
		public override IEnumerable<H> TopNodes
		{
			get
			{
				// Top nodes are translated once and cached; later changes in the wrapped forest's
				// top nodes are not seen until Dispose clears the cache.
				if (m_TopNodes == null)
				{
					m_TopNodes = new List<H>();
					foreach (var item in m_Forest.TopNodes)
					{
						m_TopNodes.Add(TranslateToHandle(item));
					}
				}
				return m_TopNodes;
			}
		}

		/// <summary>
		/// IForest overload
		/// </summary>
		public override IEnumerable<H> Children(H h)
		{
			// Children are translated lazily as the caller enumerates them.
			return new FunctorApplyEnumerable<T, H>(TranslateToHandle, m_Forest.Children(TranslateFromHandle(h)));
		}

		/// <summary>
		/// IForest overload
		/// </summary>
		public override bool IsLeaf(H h)
		{
			return m_Forest.IsLeaf(TranslateFromHandle(h));
		}

		/// <summary>
		/// IForest overload
		/// </summary>
		public override void Dispose()
		{
			m_Translator = null;
			m_Forest = null;
			m_TopNodes = null;
			base.Dispose();
		}
		#endregion
	}
}
