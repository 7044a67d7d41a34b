/*
 * Generates an implicit tree of longs with the single root 0. The children of node t run from
 * Factor*t+1 through Factor*t+Factor. Any node greater than MaxHierarchical is a leaf. Parents
 * inverts the formula with (t-1)/Factor. Changing Factor or MaxHierarchical raises a change event
 * with null args, so listeners rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <summary>
	/// A forest of 
	/// <para></para>
	/// <code>Factor * x + 1 to ... Factor * (x + 1)</code>
	/// <para></para>
	/// where x = 0,1,2,3, ... , MaxHierarchical. The MaxHierarchical value can be changed at runtime.<br />
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LongFormulaForest : BasicForest<long>
	{
        #region Members ---------------

        private long m_Factor;
        private long m_MaxHierarchical;
        #endregion

        #region Public Methods
		public long Factor 
		{
            get
            {
                return m_Factor;
            }
            set
            {
                m_Factor = value;
                RaiseEvent(null);
            }
        }

		public long MaxHierarchical 
		{
            get
            {
                return m_MaxHierarchical;
            }
            set
            {
                m_MaxHierarchical = value;
                RaiseEvent(null);
            }
        }

        /// <summary>
        /// Sets both values and raises one event, where the two property setters would raise two.
        /// </summary>
        public void SetFactorAndMaxHierarchical(long factor, long maxHier)
        {
            this.m_Factor = factor;
            this.m_MaxHierarchical = maxHier;
            RaiseEvent(null);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public LongFormulaForest(long factor, long maxHier)
		{
            Factor = factor;
            MaxHierarchical = maxHier;
        }

        #endregion

        public IEnumerable<long> Parents (long t)
        {
            if (t <= 0L)
            {
                return new EmptyEnumerable<long>();
            }
            // Example with Factor 3: Parents(8) gives (8-1)/3 = 2. Node 0 and negative values have
            // no parent.
            t--;
            return new List<long>() { t / m_Factor };
        }

        #region Overridden methods
        /// <summary>
        /// Overloaded property
        /// </summary>
        public override IEnumerable<long> TopNodes
        {
            get
            {
                yield return 0;
            }
            set
            {
                // The root is fixed at 0 by the formula, so assigning top nodes throws.
                throw new Exception("Cannot set TopNodes");
            }
        }
        
        public override IEnumerable<long> Children(long t)
        {
            if (IsLeaf(t))
            {
                return new EmptyEnumerable<long>();
            }
            // Example with Factor 3: the children of 2 start at 7 and count up by one, Factor
            // values in all, giving 7, 8 and 9.
            return new SelfApplicationEnumerable<long>(Factor * t + 1, n => n + 1, Factor);
        }

        public override bool IsLeaf(long t)
        {
            // A node equal to MaxHierarchical still has children. With MaxHierarchical 2 and
            // Factor 3, nodes 0 to 2 expand, and their children 3 to 9 are all leaves.
            return t > MaxHierarchical;
        }
        #endregion
	}
}
