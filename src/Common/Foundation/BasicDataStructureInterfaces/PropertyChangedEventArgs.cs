using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Changes to a property.
    /// </summary>
    /// <typeparam name="T">The type of the objects of the domain of the property.</typeparam>
    /// <typeparam name="R">The type of the objects of the range of the property.</typeparam>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class PropertyChangedEventArgs<T, R> : EventArgs
    {
        /// <summary>
        /// Returns a predicate to determine if the additional information with some name has changed.
        /// </summary>
        public abstract IFunction<string, bool> AdditionalInformationChanged { get; }

        /// <summary>
        /// Returns a predicate to determine if the mapping for some elements of the domain has changed.
        /// </summary>
        public abstract IFunction<T, bool> Changed { get; }

        /// <summary>
        /// Returns a predicate to determine if the metadata for some elements of the domain has changed.
        /// <remarks>Metadata are information about the mappings, but they are not part of the mapping itself. Consider the image of an element R as one metadata, when the mapping is from T to1 R.</remarks>
        /// </summary>
        public abstract IFunction<T, bool> MetaDataChanged { get; }
    }
}
