using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a SeqForest.
    /// </summary>
    /// <typeparam name="T">The type of nodes of forest.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SeqForestChangedEventArgs<T>
    {
        /// <summary>
        /// The structure of the children of these sequences has changed completely.
        /// </summary>
        public abstract IFunction<IEnumerable<T>, bool> ChildrenChanged { get; }
    }
}
