using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a directed graph
    /// </summary>
    /// <typeparam name="N">The type of the nodes.</typeparam>
    /// <typeparam name="E">The type of the edges.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class DirectedGraphChangedEventArgs<N, E> : EventArgs
    {
        /// <summary>
        /// The constructor
        /// </summary>
        protected DirectedGraphChangedEventArgs(){}
    }

}
