/*
 * Event arguments whose property-changed and hierarchy-changed predicates are kept in fields and
 * assigned after construction through the two setters. Both read as null until they are set.
 */
using System.Runtime.InteropServices;

using DFunc = torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunction<string, bool>;

namespace torneTec.Common.Foundation.BasicDataStructures.GenericObject
{
    /// <summary>
    /// Changed event arguments whose property and hierarchy change functions can be set.
    /// </summary>
    [ComVisible(false)]
    public class SimpleGenericObjectChangedEventArgs : BasicDataStructureInterfaces.GenericObjectChangedEventArgs
    {
        private DFunc m_PropertyChanged;
        private DFunc m_HierarchyChanged;

        public override DFunc PropertyChanged
        {
            get { return m_PropertyChanged; }
        }

        /// <summary>
        /// Each call replaces the stored predicate, and passing null clears it; SetHierarchyChanged
        /// works the same way for the hierarchy predicate.
        /// </summary>
        public void SetPropertyChanged(DFunc f)
        {
            m_PropertyChanged = f;
        }

        public override DFunc HierarchyChanged
        {
            get { return m_HierarchyChanged; }
        }

        public void SetHierarchyChanged(DFunc f)
        {
            m_HierarchyChanged = f;
        }
    }
}
