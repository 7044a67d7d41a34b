using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a read set.
    /// </summary>
    /// <typeparam name="T">The type of the objects of the domain of the property.</typeparam>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ReadSetChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Returns a predicate to determine if the set has changed.
        /// </summary>
        public abstract IFunction<T, bool> Changed { get; }
    }
}
