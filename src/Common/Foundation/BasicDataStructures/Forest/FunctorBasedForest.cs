using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;


namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <summary>
	/// This overload is a minimum-overload only offering TopNodes with a Functor.
	/// TopNodes can be changed later with a new Functor but remains read-only in this overload.
	/// </summary>
	/// <typeparam name="T">The type of the nodes in the forest.</typeparam>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FunctorBasedForest<T> : BasicForest<T>
	{

        #region Members ---------------

        private Functor<IEnumerable<T>> m_TopNodes;
        private Functor<T, IEnumerable<T>> m_ChildNodes;
        private Functor<T, bool> m_IsLeaf;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="topNodesFct">the Functor of the TopNodes property</param>
        public FunctorBasedForest(Functor<IEnumerable<T>> topNodesFct)
        {
            // Only the top nodes are set here; children and leaf tests stay unset until the
            // properties are assigned, so a new instance reports no children for any node.
            m_TopNodes = topNodesFct;
            m_ChildNodes = null;
            m_IsLeaf = null;
            // Each instance gets its own change wrapper, which Dispose later releases.
            ChangedWrapper = new EventWrapper<IForest<T>, ForestChangedEventArgs<T>>();
        }

        #region TopNodesFunctor
        /// <summary>
        /// Constructor parameter accessor: The Functor used to return the topnodes of this instance in the TopNodes property.
        /// </summary>
        public Functor<IEnumerable<T>> TopNodesFunctor
        {
            get
            {
                return m_TopNodes;
            }
            set
            {
                m_TopNodes = value;
            }
        }
        #endregion

        #region ChildNodesFunctor

        /// <summary>
        /// Constructor parameter accessor: The Functor used to return the childnodes of one (parent) node in the Children method.
        /// </summary>
        public Functor<T, IEnumerable<T>> ChildNodesFunctor
        {
            get
            {
                return m_ChildNodes;
            }
            set
            {
                m_ChildNodes = value;
            }
        }
        #endregion

        #region IsLeafFunctor
        /// <summary>
        /// Constructor parameter accessor: The Functor used to test whether a node shall be treated
        /// as a leaf node in this instance.
        /// </summary>
        public Functor<T, bool> IsLeafFunctor
        {
            get
            {
                return m_IsLeaf;
            }
            set
            {
                m_IsLeaf = value;
            }
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Overload of the IForest-defined property: Returns the Top nodes of this instance.
        /// </summary>
        public override IEnumerable<T> TopNodes
        {
            get
            {
                // An unset functor yields an empty sequence rather than null, so callers can
                // always enumerate the result.
                if (m_TopNodes == null)
                {
                    return new EmptyEnumerable<T>();
                }
                // The functor is called again on every read; nothing is cached, so a replaced
                // functor takes effect at once.
                return m_TopNodes();
            }
        }

        /// <summary>
        /// Overload of the IForest-defined method: Returns the child nodes of a
        /// given parent node.
        /// </summary>
        public override IEnumerable<T> Children(T node)
        {
            // With no child functor every node has no children, and the base leaf test then sees
            // every node as a leaf.
            if (m_ChildNodes == null)
            {
                return new EmptyEnumerable<T>();
            }
            return m_ChildNodes(node);
        }

        /// <summary>
        /// Overload of the IForest-defined method: Calls the IsLeaf constructor parameter
        /// if it is not null or calls the IForest.Children base implementation to test if a node is a leaf.
        /// </summary>
        public override bool IsLeaf(T node)
        {
            // Without a leaf functor the base implementation decides, which relies on Children.
            if (m_IsLeaf == null)
            {
                return base.IsLeaf(node);
            }
            return m_IsLeaf(node);
        }

        /// <summary>
        /// Overload of the base method Dispose.
        /// </summary>
        public override void Dispose()
        {
            // The wrapper is released before the functors are cleared and the base is disposed.
            ChangedWrapper.Dispose();
            m_TopNodes = null;
            m_ChildNodes = null;
            m_IsLeaf = null;
            base.Dispose();
        }
        #endregion

        #region ToString
        /// <summary>
        /// Overload from implicit Object with additional information
        /// </summary>
        /// <returns>The String</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("FunctorBaseForest(");
            sb.Append(DebugHelper.GetDebugId(this));
            sb.Append(", ");
            sb.Append(DebugHelper.GetDebugTag(this));
            sb.Append(")");
            return sb.ToString();
        }
        #endregion

    }
}
