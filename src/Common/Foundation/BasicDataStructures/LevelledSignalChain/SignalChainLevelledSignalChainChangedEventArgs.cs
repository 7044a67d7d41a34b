/*
 * Adapts a signal-chain change notice to the levelled-signal-chain notice type by forwarding each
 * flag and function from the wrapped notice. With no wrapped notice, NumberOfColumnsChanged
 * reports true and every function property returns null.
 */
using System;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.LevelledSignalChain
{
    /// <summary>
    /// Wraps a SignalChainChanged notice so it can be passed on as a levelled-signal-chain change
    /// notice; a null wrapped notice means everything may have changed.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SignalChainLevelledSignalChainChangedEventArgs<T> : LevelledSignalChainChangedEventArgs<T>
    {
        /// <summary>
        /// May be null, so every getter checks it on each read.
        /// </summary>
        private SignalChainChangedEventArgs<T> m_SignalChainChangedEventArgs;

        public SignalChainLevelledSignalChainChangedEventArgs(SignalChainChangedEventArgs<T> eA)
        {
            m_SignalChainChangedEventArgs = eA;
        }

        public override bool NumberOfColumnsChanged
        {
            // A missing notice is reported as a change in the number of columns.
            get { return m_SignalChainChangedEventArgs == null || m_SignalChainChangedEventArgs.NumberOfColumnsChanged; }
        }

        public override IFunction<int, bool> BlocksOfColumnChanged
        {
            // Returns null instead of a function when there is no wrapped notice; the remaining
            // getters follow the same pattern.
            get { return m_SignalChainChangedEventArgs == null ? null : m_SignalChainChangedEventArgs.BlocksOfColumnChanged; }
        }

        public override IFunction<T, bool> PinsOfBlocksChanged
        {
            get { return m_SignalChainChangedEventArgs == null ? null : m_SignalChainChangedEventArgs.PinsOfBlocksChanged; }
        }

        public override IFunction<T, bool> ChildrenOfPinsChanged
        {
            get { return m_SignalChainChangedEventArgs == null ? null : m_SignalChainChangedEventArgs.ChildrenOfPinsChanged; }
        }

        public override IFunction<T, bool> ConnectionsOfPinsChanged
        {
            get { return m_SignalChainChangedEventArgs == null ? null : m_SignalChainChangedEventArgs.ConnectionsOfPinsChanged; }
        }

        public override IFunction<T, bool> PinsOfConnectionChanged
        {
            get { return m_SignalChainChangedEventArgs == null ? null : m_SignalChainChangedEventArgs.PinsOfConnectionChanged; }
        }
    }
}
