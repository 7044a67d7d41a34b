using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    /// <summary>
    /// Forest which stores an enumeration of top nodes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StoreTopNodesEnumerableForestBase<T> : BasicForest<T>
    {
        #region Private fields
        /// <summary>
        /// Enumeration of top nodes.
        /// </summary>
        private IEnumerable<T> m_TopNodes;
        #endregion

        #region Public methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public StoreTopNodesEnumerableForestBase(IEnumerable<T> topNodes)
        {
            if (topNodes == null)
            {
                // A null argument becomes an empty enumeration, so TopNodes is never null.
                topNodes = new EmptyEnumerable<T>();
            }
            m_TopNodes = topNodes;
        }
        /// <summary>
        /// Base constructor with empty enumeration of top nodes.
        /// </summary>
        public StoreTopNodesEnumerableForestBase() : this(null)
        {
        }
        #endregion
        #region Spezialized from BasicForest
        /// <summary>
        /// Property TopNodes, which may be set. 
        /// A null value is stored as an empty enumeration.
        /// </summary>
        public override IEnumerable<T> TopNodes
        {
            get
            {
                return m_TopNodes;
            }
            set
            {
                if (value == null)
                {
                    // Same rule as the constructor: null is stored as an empty enumeration.
                    value = new EmptyEnumerable<T>();
                }
                m_TopNodes = value;
            }
        }
        /// <summary>
        /// method to set top nodes... which takes an IEnumerable.
        /// a ForestChangeEventArgs is sent... "TopNodesChanged".
        /// </summary>
        public void SetTopNodes(System.Collections.IEnumerable eN)
        {
            // The untyped enumeration is wrapped so that it enumerates as T.
            TopNodes = WrapTypelessEnumerable<T>.Create(eN);
            // The event goes out only after the new top nodes are stored, so handlers reading
            // TopNodes see the new value. Assigning TopNodes directly raises no event.
            this.RaiseEvent(SimpleForestChangedEventArgs<T>.CreateTopNodesChanged());
        }
        #endregion
        #region Pseudo-abstract-behavior (forest topNodes can be changed).
        /// <summary>
        /// Children are empty for all t. However, this base class is purposed for
        /// overriding the behaviour of this method.
        /// </summary>
        public override IEnumerable<T> Children(T t)
        {
            // Kept consistent with IsLeaf returning true; a subclass that yields children must
            // also override IsLeaf.
            return new EmptyEnumerable<T>();
        }
        /// <summary>
        /// Nodes are all leaves.
        /// </summary>
        public override bool IsLeaf(T t)
        {
            return true;
        }
        #endregion
    }
}
