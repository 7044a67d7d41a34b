/*
 * Visitor that appends each visited element to a list and can stop the traversal once MaxElements
 * elements are held. The hierarchical start and stop callbacks add nothing and only report whether
 * more elements are wanted.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Visitor
{
    [ComVisible(false)]
    public class CollectAllVisitor<T> : DisposableBase, IVisitor<T>
    {
        public List<T> Elements { get { return m_List; } }

        private List<T> m_List;

        public int MaxElements { get { return m_MaxElements; }  set { m_MaxElements = value; } }
        private int m_MaxElements;


        /// <summary>
        /// A negative MaxElements, the default -1, means no limit. With MaxElements 2, the second
        /// Visit brings Count to 2 and returns false. Elements already in a list passed to the
        /// constructor count toward the limit.
        /// </summary>
        private bool WantMoreElements()
        {
            return (MaxElements < 0) || (MaxElements > m_List.Count);
        }

        /// <summary>
        /// A null list is replaced by a new one; a list that is passed in is filled in place.
        /// </summary>
        public CollectAllVisitor(List<T> l)
        {
            if (l == null) l = new List<T>();
            m_List = l;
            MaxElements = -1;
        }


        public CollectAllVisitor()
            : this(null)
        {

        }


        public bool StartVisitHierarchical(T t)
        {
            return WantMoreElements();
        }

        public bool StopVisitHierarchical(T t)
        {
            return WantMoreElements();
        }

        public bool Visit(T t)
        {
            m_List.Add(t);
            return WantMoreElements();
        }

        /// <summary>
        /// Drops the list reference, so Elements returns null after disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_List = null;
        }


    }
}
