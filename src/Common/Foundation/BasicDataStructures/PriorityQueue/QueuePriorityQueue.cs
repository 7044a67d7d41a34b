/*
 * Satisfies the priority-queue contract with a plain first-in, first-out Queue<T>, so RemoveTop
 * hands items back in the order they were added, with no ranking. Every member forwards directly
 * to the one wrapped queue.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.PriorityQueue
{
    /// <summary>
    /// Simple implementation of a priority queue with a queue (not threadsafe)
    /// </summary>
    [ComVisible(false)]
    public class QueuePriorityQueue<T> : DisposableBase, IPriorityQueue<T>
    {
        public QueuePriorityQueue()
        {
            // The queue starts empty and is the only state this class keeps.
            m_Queue = new Queue<T>();
        }

        #region IPriorityQueue<T> Members

        public long Count
        {
            get { return m_Queue.Count; }
        }

        public T RemoveTop()
        {
            // The oldest remaining item comes out first; on an empty queue Queue<T>.Dequeue throws
            // InvalidOperationException.
            return m_Queue.Dequeue();
        }

        public void Add(T t)
        {
            m_Queue.Enqueue(t);
        }

        public void Add(IEnumerable<T> eN)
        {
            // Items go in one at a time in enumeration order, which gives the same result as
            // calling Add for each.
            foreach (T t in eN)
            {
                m_Queue.Enqueue(t);
            }
        }

        public void Clear()
        {
            m_Queue.Clear();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates from oldest to newest without removing anything.
            return m_Queue.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Queue.GetEnumerator();
        }

        #endregion

        #region Implementation

        private Queue<T> m_Queue;

        #endregion
    }
}
