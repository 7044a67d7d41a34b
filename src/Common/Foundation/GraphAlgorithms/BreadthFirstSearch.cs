using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.PriorityQueue;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
	/// <summary>
	/// This class implements the breadth first search algorithm for trees and forests.
	/// </summary>
	/// <remarks>
	/// The start nodes are the top nodes of the forest.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false) ]
	public class BreadthFirstSearch<T> : IFunctor<IForest<T>, bool>, IFunctor<IForest<T>, IEnumerable<T>, bool>
	{
		#region Fields

		private IPriorityQueue<T> m_PriorityQueue;
		private Functor<T, bool> m_VisitFunctor;
		private Functor<T, bool> m_IgnoreFunctor;
		private long m_MaxVisits;

		#endregion

		#region Constructor

		/// <summary>
		/// This is the default constructor that uses a QueuePriorityQueue to store the nodes.
		/// </summary>
		public BreadthFirstSearch()
		{
			PriorityQueue = new QueuePriorityQueue<T>();
			m_MaxVisits = long.MaxValue;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The priority queue that is used to store the visited nodes.
		/// </summary>
		public IPriorityQueue<T> PriorityQueue
		{
			set
			{
				m_PriorityQueue = value;
			}
			get
			{
				return m_PriorityQueue;
			}
		}

		/// <summary>
		/// The functor that is called when a node is visited.
		/// </summary>
		public Functor<T, bool> VisitFunctor
		{
			set
			{
				m_VisitFunctor = value;
			}
			get
			{
				return m_VisitFunctor;
			}
		}

		/// <summary>
		/// The functor that is called to determin if a node should be ignored.
		/// </summary>
		public Functor<T, bool> IgnoreFunctor
		{
			set
			{
				m_IgnoreFunctor = value;
			}
			get
			{
				return m_IgnoreFunctor;
			}
		}

		/// <summary>
		/// The Apply method is only done a given number of times. This number is defined by MaxVisits.
		/// </summary>
		public long MaxVisits
		{
			set
			{
				m_MaxVisits = value;
			}
			get
			{
				return m_MaxVisits;
			}
		}
		#endregion

		#region IFunctor<IForest<T>, bool> Members

		/// <summary>
		/// Apply the breadth first search algorithm to a given tree/forest
		/// </summary>
		/// <param name="f">The tree/forest that should be searched.</param>
		/// <returns>false, if the visit functor stopped the search.</returns>
		public bool Apply(IForest<T> f)
		{
			return Apply(f, null);
		}


		#endregion

		#region IFunctor<IForest<T>,IEnumerable<T>,bool> Members

		/// <summary>
		/// Apply the breadth first search algorithm to a given tree/forest, using for
		/// each node functors which are defined as properties.
		/// </summary>
		/// <param name="f">The tree/forest to be searched.</param>
		/// <param name="startNodes">The enumerable of nodes that should be used as start nodes.</param>
		/// <returns>True if the visit functor returned true the last time it was called.</returns>
		public bool Apply(IForest<T> f, IEnumerable<T> startNodes)
		{
			bool finish = true;

			// Without a forest or a visit functor nothing is visited, and the result stays true.
			if (f != null && VisitFunctor != null)
			{
				// A null start set falls back to the forest's top nodes.
				if (startNodes == null)
					startNodes = f.TopNodes;

				if (startNodes != null)
				{
					PriorityQueue.Add(startNodes);

					Functor<T, bool> ignore = IgnoreFunctor;
					long nVisit = 0;

					while (PriorityQueue.Count > 0)
					{
						// The counter rises before the ignore check, so ignored nodes also count
						// toward MaxVisits.
						nVisit++;

						T elem = PriorityQueue.RemoveTop();

						// An ignored node is neither visited nor expanded, so its whole subtree is
						// skipped unless another path reaches it.
						if (ignore == null || !ignore(elem))
						{
							finish = VisitFunctor(elem);

							// The node is visited before the limit is checked, so at least one
							// node is visited even when MaxVisits is zero or negative. The queue is
							// emptied on stopping, so a later Apply starts with its own nodes only.
							if (finish == false || nVisit >= MaxVisits)
							{
								PriorityQueue.Clear();
								break;
							}

							// Children are queued only after a successful visit. This gives
							// breadth-first order with the default queue.
							PriorityQueue.Add(f.Children(elem));
						}
					}
				}

			}

			return finish;
		}

		#endregion
	}
}
