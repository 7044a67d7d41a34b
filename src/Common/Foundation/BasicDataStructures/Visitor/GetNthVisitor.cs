/*
 * Visitor that captures the element at zero-based position Counter in visiting order and then
 * stops the traversal.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Visitor
{
    [ComVisible(false)]
    public class GetNthVisitor<T> : DisposableBase, IVisitor<T>
    {
        public bool Found { get { return m_Found; } }
        private bool m_Found;
        

        public T Element { get { return m_Element; } }
        private T m_Element;

        public int Counter { get { return m_Counter; }  set { m_Counter = value; } }
        private int m_Counter;


        public GetNthVisitor(int count)
        {
            m_Counter = count;
        }

        public GetNthVisitor()
        {
        }


        /// <summary>
        /// The hierarchical callbacks let the traversal continue only until the element is found.
        /// </summary>
        public bool StartVisitHierarchical(T t)
        {
            return !Found;
        }

        public bool StopVisitHierarchical(T t)
        {
            return !Found;
        }

        /// <summary>
        /// Counter counts down once per visit. With Counter 2, the first two visits return true,
        /// and the third stores the element, sets Found and drops Counter to -1, so false is
        /// returned. The default constructor leaves Counter at 0, which captures the first element.
        /// </summary>
        public bool Visit(T t)
        {
            if (Counter == 0)
            {
                m_Element = t;
                m_Found   = true;
            }

            if (--Counter < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Clears the captured element, while Found keeps its value.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_Element = default(T);
        }

    }
}
