using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a Forest.
    /// </summary>
    /// <typeparam name="T">The type of nodes of forest.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ForestChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The set of top nodes has changed.
        /// </summary>
        public abstract bool TopNodesChanged { get; }

        /// <summary>
        /// The children of these nodes have been appended (added at the end)
        /// </summary>
        public abstract IFunction<T, Pair<int, IEnumerable<T>>> ChildrenAppended { get; }

        /// <summary>
        /// The structure of the children of these nodes has changed completely. The indices of the child nodes as well some local meta data have changed.
        /// </summary>
        public abstract IFunction<T, bool> ChildrenChanged { get; }

        /// <summary>
        /// The meta data of these nodes have changed but not the structure.
        /// </summary>
        public abstract IFunction<T, bool> MetaDataChanged {  get; }
    }
    
    /// <summary>
    /// Changes to a levelled Forest.
    /// </summary>
    /// <typeparam name="T">The type of nodes of levelled forest.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class LevelledForestChangedEventArgs<T> : ForestChangedEventArgs<T>
    {
        /// <summary>
        /// The levelled children of these nodes have changed.
        /// </summary>
        public abstract IFunction<Pair<int, T>, bool> LevelledChildrenChanged { get; }
    }
}
