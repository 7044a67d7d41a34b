using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <summary>
	/// A concrete decorator forest that applies an <see cref="Functor{T}"/> on the Children method.
	/// </summary>
	/// <typeparam name="T">The type of the nodes in the forest.</typeparam>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ManipulateChildrenForest<T> : DecoratorForest<T>, IForest<T>
	{

        #region members

		private Functor<IEnumerable<T>, IEnumerable<T>> m_EnumerableFunctor;
        private Functor<T, bool> m_IsLeafFunctor;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public ManipulateChildrenForest(IForest<T> decorated) : base(decorated)
		{
		}

		#region accessors

		#region EnumerableFunctor
		/// <summary>
		/// Accessor for the Functor applied on IEnumerable's of the Children method.
		/// </summary>
		public Functor<IEnumerable<T>, IEnumerable<T>> EnumerableFunctor
		{
			get
			{
				return m_EnumerableFunctor;
			}
			set
			{
				m_EnumerableFunctor = value;
			}
		}

        private IEnumerable<T> TransformEnumerable(IEnumerable<T> eN)
        {
			// With no functor the sequence from the decorated forest passes through unchanged.
			if (EnumerableFunctor == null) 
            {
				return eN;
            }
            return EnumerableFunctor(eN);
        }

        #endregion accessors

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
            // A node is a leaf when its transformed children are empty, so filtered-out children
            // also make it a leaf.
            IsLeafFunctor = t => {
				return !this.Children(t).GetEnumerator().MoveNext();
            };
        }
        #endregion IsLeafFunctor

        #endregion accessors

        #region Overridden methods
        /// <summary>
        /// Overloaded (ReadOnly) property
        /// </summary>
        public override IEnumerable<T> TopNodes
        {
            // The same transform applies to top nodes and to children.
            get
            {
                var e = base.TopNodes;
                return TransformEnumerable(e);
            }
        }

        /// <summary>
        /// Method overwritten
        /// </summary>
        public override IEnumerable<T> Children(T t)
        {
            var e = base.Children(t);
            return TransformEnumerable(e);
        }

        /// <summary>
        /// Method overwritten
        /// </summary>
        public override bool IsLeaf(T t)
        {
            // Without a leaf functor the decorated forest decides, ignoring the transform, so it
            // may disagree with Children.
            if (IsLeafFunctor == null)
            {
                return base.IsLeaf(t);
            }
            return IsLeafFunctor(t);
        }
        #endregion

    }
}
