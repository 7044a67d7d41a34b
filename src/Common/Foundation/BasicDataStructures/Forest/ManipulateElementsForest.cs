using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <summary>
	/// WIll be replaced by <see cref="ManipulateChildrenForest{T}"/> helping functions
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ManipulateElementsForest<T> : DecoratorForest<T>
	{
        private Functor<IEnumerable<T>, IEnumerable<T>> m_ChildrenFunctor;
        private Functor<IEnumerable<T>, IEnumerable<T>> m_TopNodesFunctor;
        private Functor<T, bool> m_IsLeafFunctor;

		public ManipulateElementsForest(IForest<T> decorated) : base(decorated)
        {
        }

        #region accessors

        #region ChildrenFunctor
        /// <summary>
        /// Accessor for the Functor applied on IEnumerable's of the Children method.
        /// </summary>
        public Functor<IEnumerable<T>, IEnumerable<T>> ChildrenFunctor
        {
            get
            {
                return m_ChildrenFunctor;
            }
            set
            {
                m_ChildrenFunctor = value;
            }
        }
        #endregion ChildrenFunctor
        #region TopNodes

        /// <summary>
        /// Accessor for the Functor applied on IEnumerable's of the TopNodes method.
        /// </summary>
        public Functor<IEnumerable<T>, IEnumerable<T>> TopNodesFunctor
        {
            get
            {
                return m_TopNodesFunctor;
            }
            set
            {
                m_TopNodesFunctor = value;
            }
        }
        #endregion TopNodes
        #region IsLeafFunctor

        /// <summary>
        /// Accessor for the IsLeaf functor which replaces usage of Children enumerated objects count.
        /// </summary>
        public Functor<T, bool> IsLeafFunctor
        {
            get
            {
                return m_IsLeafFunctor;
            }
            set
            {
                m_IsLeafFunctor = value;
            }
        }
        /// <summary>
        /// Create and set default for IsLeaf functor.
        /// </summary>
        public void SetIsLeafFunctorForEnumerableFunctor()
        {
            // Tests the first transformed child only; Children is evaluated again on each call.
            IsLeafFunctor = t => {
				return !this.Children(t).GetEnumerator().MoveNext();
            };
        }
        #endregion IsLeafFunctor

        #endregion accessors

        /// <summary>
        /// Overloaded (ReadOnly) property
        /// </summary>
        public override IEnumerable<T> TopNodes
        {
            get
            {
				// Unlike ManipulateChildrenForest, top nodes and children may be given different
				// transforms.
				if (this.TopNodesFunctor != null)
				{
	                return TopNodesFunctor(base.TopNodes);
				}
                return base.TopNodes;
            }
        }

        /// <summary>
        /// Method overwritten
        /// </summary>
        public override IEnumerable<T> Children(T t)
        {
            // With no functor the decorated forest's children are returned untouched.
            if (ChildrenFunctor != null)
            {
                return ChildrenFunctor(base.Children(t));
            }
            return base.Children(t);
        }

        /// <summary>
        /// Method overwritten
        /// </summary>
        public override bool IsLeaf(T t)
        {
            // Without a leaf functor the decorated forest decides and ignores ChildrenFunctor.
            if (IsLeafFunctor == null)
            {
                return base.IsLeaf(t);
            }
            return IsLeafFunctor(t);
        }
	}
}
