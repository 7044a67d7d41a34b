using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.PriorityQueue
{
    /// <summary>
    /// Implementation of a priority queue with a stack (not threadsafe)
    /// 
    /// despite the name it it implemented as follows:
    ///  - every time an item is added it is checked if this should be added on the queue on top of the stack or not
    ///  - if this is the case, the elements are added to a new queue
    /// This should not reorganize the priority queue in memory as the memory structure of the previous layers is kept stable.
    /// Therefore the allocated heap memory should be less fragmented
    /// </summary>
    [ComVisible(false)]
    public class StackedPriorityQueue<T> : DisposableBase, IPriorityQueue<T>
    {
        /// <summary>
        /// Items for which this returns true start a new queue layer that is served before all
        /// items added earlier.
        /// </summary>
        public Functor<T, bool> ElevateFunctor
        {
            get { return m_ElevateFunctor; }
            set { m_ElevateFunctor = value; }
        }


        public StackedPriorityQueue() : this(null)
        {
        }

        public StackedPriorityQueue(Functor<T, bool> elevateFunctor)
        {
            m_QueueStack = new Stack<Queue<T>>();
            ElevateFunctor = elevateFunctor;
        }

        #region IPriorityQueue<T> Members

        public long Count
        {
            get { return m_Count; }
        }

        public T RemoveTop()
        {
            // The count drops before the empty check, so a call on an empty queue leaves the count
            // at minus one while Peek throws.
            m_Count--;
            Queue<T> theQueue = m_QueueStack.Peek();
            // Layers emptied by earlier removals are only popped here, lazily; a stack of only
            // empty layers makes Peek throw once the last is popped.
            while (theQueue.Count == 0)
            {
                m_QueueStack.Pop();
                theQueue = m_QueueStack.Peek();
            }
            return theQueue.Dequeue();
        }

        public void Add(T t)
        {
            m_Count++;
            Functor<T, bool> f = ElevateFunctor;
            // An elevated item always gets a new layer; e.g. adding A, B(elevated), C yields
            // layers [A] and [B, C], removed as B, C, A.
            if ((f != null && f(t)) || m_QueueStack.Count == 0)
            {
                m_QueueStack.Push(new Queue<T>());
            }
            // Later non-elevated items join the top layer, so they are served before older lower
            // layers.
            m_QueueStack.Peek().Enqueue(t);
        }

        public void Add(IEnumerable<T> eN)
        {
            Functor<T, bool> f = ElevateFunctor;
            if (f == null)
            {
                foreach (T t in eN)
                {
                    Add(t);
                }
            }
            else
            {
                // Unlike single adds, here non-elevated items go to the layer that was on top
                // before the batch, not to the elevated layer.
                if (m_QueueStack.Count == 0)
                {
                    m_QueueStack.Push(new Queue<T>());
                }
                Queue<T> theSimpleQueue = m_QueueStack.Peek();
                Queue<T> theNewQueue = null;
                foreach (T t in eN)
                {
                    m_Count++;
                    if (f(t))
                    {
                        if(theNewQueue == null)
                        {
                            theNewQueue = new Queue<T>();
                        }
                        // All elevated items of one batch share a single new layer in their input
                        // order, rather than one layer each.
                        theNewQueue.Enqueue(t);
                    }
                    else
                    {
                        theSimpleQueue.Enqueue(t);                        
                    }
                }
                if (theNewQueue != null)
                {
                    // Pushed only after the loop, so this layer is served first while the batch's
                    // other items stay below it.
                    m_QueueStack.Push(theNewQueue);
                }
            }
        }

        public void Clear()
        {
            m_Count = 0;
            // Dropping every layer means the next add starts a fresh bottom layer.
            m_QueueStack.Clear();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Implementation

        private long m_Count;
        private Stack<Queue<T>> m_QueueStack;
        private Functor<T, bool> m_ElevateFunctor;

        #endregion
    }
}
