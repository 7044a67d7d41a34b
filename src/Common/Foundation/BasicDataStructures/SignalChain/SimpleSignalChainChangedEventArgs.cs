/*
 * Records which parts of a signal chain changed, as one boolean and five predicate functions over
 * column indices or items of type T. The constructor fills every predicate with a constant
 * function of the given value. Each setter can afterwards swap in a single predicate, so a
 * producer starts from everything changed or nothing changed and then refines individual
 * categories.
 */
using System;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
    /// <summary>
    /// Simple signal chain change event information.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleSignalChainChangedEventArgs<T> : SignalChainChangedEventArgs<T>
    {
        /// <summary>
        /// Neither constructor touches this field, so it stays false even when init is true; only
        /// SetNumberOfColumnsChanged changes it.
        /// </summary>
        bool m_NumberOfColumnsChanged;
        
        IFunction<int,bool> m_BlocksOfColumnChanged;
        
        /// <summary>
        /// The four item predicates are answered per item of type T, and after construction they
        /// all refer to the same ConstantFunction instance.
        /// </summary>
        IFunction<T,bool> m_PinsOfBlocksChanged;

        IFunction<T,bool> m_ChildrenOfPinsChanged;

        IFunction<T,bool> m_ConnectionsOfPinsChanged;

        IFunction<T,bool> m_PinsOfConnectionChanged;

        /// <summary>
        /// Choose init to true if everything shouldbe set to changed
        /// </summary>
        public SimpleSignalChainChangedEventArgs(bool init)
        {
            // With init true every column index reports changed; with false, none does.
            IFunction<int,bool> columnFunc = new ConstantFunction<int,bool>(init);
            this.SetBlocksOfColumnChanged(columnFunc);
            // This one instance is shared by the four pin-related fields; replacing one through
            // its setter leaves the others on the shared constant.
            IFunction<T,bool> pinFunc = new ConstantFunction<T,bool>(init);
            this.SetChildrenOfPinsChanged(pinFunc);
            this.SetConnectionsOfPinsChanged(pinFunc);
            this.SetPinsOfBlocksChanged(pinFunc);
            this.SetPinsOfConnectionChanged(pinFunc);
        }

        /// <summary>
        /// Initializes the event args for no information
        /// </summary>
        public SimpleSignalChainChangedEventArgs()
        : this(false)
        {
        }

        #region SignalChainChangedEventArgs<T> Members

        public override bool NumberOfColumnsChanged
        {
	        get { return m_NumberOfColumnsChanged; }
        }

        /// <summary>
        /// The setters store the given value as is with no null check, so a null function passed
        /// here is what the matching property later returns.
        /// </summary>
        public void SetNumberOfColumnsChanged(bool b)
        {
            m_NumberOfColumnsChanged = b;
        }

        public override IFunction<int, bool> BlocksOfColumnChanged
        {
	        get { return m_BlocksOfColumnChanged; }
        }

        public void SetBlocksOfColumnChanged(IFunction<int, bool> f)
        {
            m_BlocksOfColumnChanged = f;
        }

        public override IFunction<T, bool> PinsOfBlocksChanged
        {
	        get { return m_PinsOfBlocksChanged; }
        }

        public void SetPinsOfBlocksChanged(IFunction<T, bool> f)
        {
            m_PinsOfBlocksChanged = f;
        }

        public override IFunction<T, bool> ChildrenOfPinsChanged
        {
	        get { return m_ChildrenOfPinsChanged; }
        }

        public void SetChildrenOfPinsChanged(IFunction<T, bool> f)
        {
            m_ChildrenOfPinsChanged = f;
        }

        public override IFunction<T, bool> ConnectionsOfPinsChanged
        {
	        get { return m_ConnectionsOfPinsChanged; }
        }

        public void SetConnectionsOfPinsChanged(IFunction<T, bool> f)
        {
            m_ConnectionsOfPinsChanged = f;
        }

        public override IFunction<T, bool> PinsOfConnectionChanged
        {
	        get { return m_PinsOfConnectionChanged; }
        }

        public void SetPinsOfConnectionChanged(IFunction<T, bool> f)
        {
            m_PinsOfConnectionChanged = f;
        }

        #endregion
    }
}
