using System;

using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a signal chain.
    /// </summary>
    /// <typeparam name="T">The type of the pins.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SignalChainChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The signal chain has more or less columns.
        /// </summary>
        public abstract bool NumberOfColumnsChanged { get; }
        
        /// <summary>
        /// The blocks of the IB level changed.
        /// </summary>
        public abstract IFunction<int, bool> BlocksOfColumnChanged { get; }

        /// <summary>
        /// The pins of a block changed.
        /// </summary>
        public abstract IFunction<T, bool> PinsOfBlocksChanged { get; }

        /// <summary>
        /// The children of pins has changed
        /// </summary>
        public abstract IFunction<T, bool> ChildrenOfPinsChanged { get; }
        
        /// <summary>
        /// The connections of pins has changed
        /// </summary>
        public abstract IFunction<T, bool> ConnectionsOfPinsChanged { get; }

        /// <summary>
        /// The pins of a connection has changed. Including the case, that the connection has been created or made obsolete.
        /// </summary>
        public abstract IFunction<T, bool> PinsOfConnectionChanged { get; }
    }

    /// <summary>
    /// Changes to a simple signal chain.
    /// </summary>
    /// <typeparam name="T">The type of the pins.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SimpleDirectedGraphChangedEventArgs<T> : EventArgs
    {
        /// <summary>Constructor</summary>
        protected SimpleDirectedGraphChangedEventArgs(){}
    }
}
