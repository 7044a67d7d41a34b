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
    public abstract class LevelledSignalChainChangedEventArgs<T> : SignalChainChangedEventArgs<T>
    {
        /// <summary>
        /// The constructor
        /// </summary>
        protected LevelledSignalChainChangedEventArgs(){}
    }
}
