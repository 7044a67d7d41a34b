using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    /// <summary>
    /// Simple forest change description with settable functions.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleForestChangedEventArgs<T> : ForestChangedEventArgs<T>
    {
        #region Private fields
        /// <summary>
        /// The flag is stored negated so that a fresh instance, with the field at its default
        /// false, reports TopNodesChanged as true.
        /// </summary>
        private bool m_TopNodesNotChanged;
        private IFunction<T, Pair<int, IEnumerable<T>>> m_ChildrenAppended;
        private IFunction<T, bool> m_ChildrenChanged;
        private IFunction<T, bool> m_MetaDataChanged;

        #endregion Private fields
        #region Public methods
        /// <summary>
        /// Creates a Forest... EventArgs, which invalidates children 
        /// of nodes in given enumeration of nodes.
        /// </summary>
        public static ForestChangedEventArgs<T> CreateChildrenChanged(IEnumerable<T> eN)
        {
            SimpleForestChangedEventArgs<T> seA = new SimpleForestChangedEventArgs<T>();
            // Only children change here; top nodes stay valid.
            seA.SetTopNodesChanged(false);
            Set<T> set = new Set<T>();
            // The set is used as the ChildrenChanged function, so it answers true exactly for the
            // nodes of eN.
            set.Add(eN);
            seA.SetChildrenChanged(set);
            // An empty set keeps MetaDataChanged non-null and reports no node as changed.
            seA.SetMetaDataChanged(new Set<T>());
            return seA;
        }
        /// <summary>
        /// Creates a Forest... EventArgs, which invalidates TopNodes.
        /// </summary>
        public static ForestChangedEventArgs<T> CreateTopNodesChanged()
        {
            // Top nodes invalidated, with empty sets so that no node reports changed children or
            // meta data.
            SimpleForestChangedEventArgs<T> seA = new SimpleForestChangedEventArgs<T>();
            seA.SetTopNodesChanged(true);
            seA.SetChildrenChanged(new Set<T>());
            seA.SetMetaDataChanged(new Set<T>());
            return seA;
        }
        #endregion Public methods
        #region Implementation of ForestChangedEventArgs
        /// <summary>
        /// tells whether TopNodes have changed.
        /// </summary>
        public override bool TopNodesChanged 
        {
            // Reads the negated field back, so the default instance answers true.
            get { return !m_TopNodesNotChanged; }
        }
        /// <summary>
        /// Sets whether top nodes have changed.
        /// </summary>
        public void SetTopNodesChanged(bool b)
        {
            m_TopNodesNotChanged = !b;
        }
        /// <summary>
        /// Returns a functor telling, which children are new for a given node.
        /// if no pair is returned, this just tells that the node will be changed somehow, 
        /// but not what, exactly. I.e. all children of the node should be considered as invalid.
        /// </summary>
        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunction<T, Pair<int, IEnumerable<T>>> ChildrenAppended 
        {
            // Neither factory sets this, so it stays null unless SetChildrenAppended is called;
            // observers then fall back to ChildrenChanged.
            get { return m_ChildrenAppended; }
        }
        public void SetChildrenAppended(IFunction<T, Pair<int, IEnumerable<T>>> f)
        {
            m_ChildrenAppended = f;
        }

        /// <summary>
        /// Returns a functor telling, whether for a given node all children are invalid.
        /// if ChildrenAppended(t)==null and ChildrenChanged(t)==true hold, then
        /// all children should be considered as invalid.
        /// </summary>
        public override IFunction<T, bool> ChildrenChanged
        {
            get { return m_ChildrenChanged; }
        }
        /// <summary>
        /// Sets Function.
        /// </summary>
        public void SetChildrenChanged(IFunction<T, bool> f)
        {
            m_ChildrenChanged = f;
        }


        /// <summary>
        /// Returns a functor telling, which nodes, i.e. T's changed their meta data.
        /// </summary>
        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunction<T, bool> MetaDataChanged
        {
            get { return m_MetaDataChanged; }
        }
        /// <summary>
        /// Sets Function.
        /// </summary>
        public void SetMetaDataChanged(IFunction<T, bool> f)
        {
            m_MetaDataChanged = f;
        }

        #endregion Implementation of ForestChangedEventArgs
    }

}
