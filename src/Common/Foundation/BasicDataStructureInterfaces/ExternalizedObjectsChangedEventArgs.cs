namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Information about changes to the set of externalized objects.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ExternalizedObjectsChangedEventArgs<T>
    {
        /// <summary>
        /// The constructor
        /// </summary>
        protected ExternalizedObjectsChangedEventArgs(){}
    }
}
