namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// This enumerator joins the elements of different enumerators.
    /// </summary>
    /// <typeparam name="T">type of the elements of the enumerator</typeparam>
    [ComVisible(false)]
    public class JoinEnumerators<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// stores the enumerators
        /// </summary>
        private List<IEnumerator<T>> m_EnumeratorList;

        /// <summary>
        /// This the the current enumerator. In case of start <c>null</c> is returned.
        /// </summary>
        private IEnumerator<IEnumerator<T>> m_CurrentEnumerator; 


        #region Adding Elements

        /// <summary>
        /// Adds e to the enumerators
        /// </summary>
        /// <param name="e">enumerator to add</param>
        public void AddEnumerator(IEnumerator<T> e)
        {
            // Null enumerators are ignored here.
            if(e != null)
            {
                this.m_EnumeratorList.Add(e);
            }
        }

        /// <summary>
        /// Adds all enumerators given in AddEnumerators
        /// </summary>
        /// <param name="eNs">eNs</param>
        public void AddEnumerators(IEnumerator<IEnumerator<T>> eNs)
        {
            while(eNs.MoveNext())
            {
                this.AddEnumerator(eNs.Current);
            }
        }

        /// <summary>
        /// Adds eN to the enumerators
        /// </summary>
        /// <param name="eN">eN</param>
        public void AddEnumerable(IEnumerable<T> eN)
        {
            if(eN != null)
            {
                this.AddEnumerator(eN.GetEnumerator());
            }
        }

        /// <summary>
        /// Adds all enumerables given in eNs
        /// </summary>
        /// <param name="eNs">eNs</param>
        public void AddEnumerables(IEnumerable<IEnumerable<T>> eNs)
        {
            foreach(IEnumerable<T> e in eNs)
            {
                this.AddEnumerable(e);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public JoinEnumerators()
        {
            // Null until the first MoveNext, which starts enumerating the list.
            this.m_EnumeratorList = new List<IEnumerator<T>>();
            this.m_CurrentEnumerator = null;
        }

        /// <summary>
        /// Constructor with enumerators, iterated with   
        /// one enumerator after the other
        /// </summary>
        /// <param name="eN">an enumeration of enumerators</param> 
        public JoinEnumerators(IEnumerable<IEnumerator<T>> eN)
            : this()
        {
            this.m_EnumeratorList.AddRange(eN);
        }

        #endregion

        #region IEnumerator<T> Members

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        public T Current
        {
            get
            {
                return this.m_CurrentEnumerator.Current.Current;
            }
        }

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        object IEnumerator.Current
        {
            get 
            {
                return this.m_CurrentEnumerator.Current.Current;
            }
        }

        /// <summary>
        /// Returns true if and only if there is another object in the enumeration
        /// (if <c>true</c> is returned, then <c>Current</c> will return a new object)
        /// </summary>
        public bool MoveNext()
        {
            // The first call creates the list enumerator, and the loop condition then advances it
            // onto the first inner enumerator. Each inner enumerator is drained before the next
            // one. Adding enumerators after the first MoveNext changes the List while it is being
            // enumerated, and List then throws InvalidOperationException.
            do
            {
                if(this.m_CurrentEnumerator == null)
                {
                    this.m_CurrentEnumerator = this.m_EnumeratorList.GetEnumerator();
                }
                else
                {
                    // Empty inner enumerators fall through to the loop condition, which moves to
                    // the next one.
                    if(this.m_CurrentEnumerator.Current.MoveNext())
                    {
                        return(true);
                    }
                }
            }
            while(this.m_CurrentEnumerator.MoveNext());
            return(false);
        }

        /// <summary>
        /// Resets the enumerator to its initial position. Goes to the first enumerator
        /// and initializes it.
        /// </summary>
        public void Reset()
        {
            // The list enumerator is recreated on the next MoveNext. Every inner enumerator is
            // reset, so each must support Reset.
            if(this.m_CurrentEnumerator != null)
            {
                this.m_CurrentEnumerator.Dispose();
                this.m_CurrentEnumerator = null;
            }
            foreach(IEnumerator<T> e in this.m_EnumeratorList)
            {
                e.Reset();
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if(this.m_EnumeratorList != null)
            {
                foreach(IEnumerator<T> e in this.m_EnumeratorList)
                {
                    e.Dispose();
                }
            }
            this.m_EnumeratorList = null;
            if(this.m_CurrentEnumerator != null)
            {
                this.m_CurrentEnumerator.Dispose();
                this.m_CurrentEnumerator = null;
            }
        }

        #endregion
    }

}
